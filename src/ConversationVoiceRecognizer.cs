/*
 * Reports voice listening status to subscribers. Once initialization has finished, a frame after
 * Start, StartRecognition raises listening true, waits six seconds, then raises false.
 * Notifications go through a WorkQueue that is enabled and disabled with the component.
 */
using System;
using System.Collections;
using UnityEngine;

public class ConversationVoiceRecognizer : MonoBehaviour
{
    private readonly WorkQueue _workQueue = new WorkQueue();

    private bool _initComplete;

    [SerializeField]
    public string AccessToken = "YOUR_ACCESS_TOKEN";

    /// <summary>
    /// Starts as an empty delegate, so invoking it never needs a null check.
    /// </summary>
    private Action<bool> _activityListeningDelegate = delegate { };
    public event Action<bool> OnListeningStatusChanged
    {
        add { _activityListeningDelegate += value; }
        remove { _activityListeningDelegate -= value; }
    }

    private IEnumerator Start()
    {
        // Initialization is delayed one frame; StartRecognition calls made before it completes
        // return without doing anything.
        yield return null;

        // Installs a process-wide certificate validation callback that accepts a server
        // certificate only when there are no SSL policy errors.
        System.Net.ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
        _initComplete = true;
    }

    public void OnEnable()
    {
        _workQueue.OnEnable(this);
    }

    public void OnDisable()
    {
        _workQueue.OnDisable(this);
    }

    public void Reload()
    {
    }

    public void StartRecognition(IActor listeningActor)
    {
        if (!_initComplete)
        {
            return;
        }

        StartCoroutine(TestVoiceRec());
    }

    private IEnumerator TestVoiceRec()
    {
        _workQueue.Enqueue(() => _activityListeningDelegate(true));

        yield return new WaitForSeconds(6);

        _workQueue.Enqueue(() => _activityListeningDelegate(false));
    }
}
