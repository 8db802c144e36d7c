/*
 * Waits until the app reports ready, then sets a fixed text on the player's subtitle manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Syritro;
using App = DollyApp;

public class TestSubs : MonoBehaviour
{
    private IEnumerator Start()
    {
        yield return App.IsReady();
        App.Instance.Player.SubtitleManager.SetText("Lorem ipsum dolor sit amet, consectetur adipiscing elit. Curabitur suscipit metus arcu, id porta enim ultrices ac. Fusce erat massa, tempus non tristique vel, malesuada a sapien. ");
    }
}
