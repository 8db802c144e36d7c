/*
 * Start runs as a coroutine that checks once per frame until MarkSplashComplete sets the flag,
 * then activates the app's object; the flag is not serialized, so it starts false.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;

public class DollySplashScreen : MonoBehaviour
{
    [SerializeField]
    private DollyApp _app;

    [NonSerialized]
    private bool _splashComplete;

    [UsedImplicitly]
    public void MarkSplashComplete()
    {
        _splashComplete = true;
    }

    public IEnumerator Start()
    {
        while (!_splashComplete)
        {
            yield return null;
        }
        
        _app.gameObject.SetActive(true);
    }

    [UsedImplicitly]
    public void WarmupShaders()
    {
    }
}
