// Stand-in for the Wwise Unity integration (AkSoundEngine, callbacks, AkGameObj, AkBank): plays nothing; events, RTPCs, states, seeks and stops are kept in Stubs.WwiseHost.
using System;
using Stubs;
using UnityEngine;

public enum AKRESULT
{
    AK_Success = 1,
    AK_Fail = 2
}

[Flags]
public enum AkCallbackType
{
    AK_EndOfEvent = 0x0001,
    AK_Duration = 0x0008,
    AK_EnableGetSourcePlayPosition = 0x100000
}

public class AkCallbackInfo
{
}

public class AkEventCallbackInfo : AkCallbackInfo
{
    public uint playingID { get; internal set; }
}

public class AkDurationCallbackInfo : AkEventCallbackInfo
{
    public float fDuration { get; internal set; }
}

public static class AkCallbackManager
{
    public delegate void EventCallback(object in_cookie, AkCallbackType in_type, AkCallbackInfo in_info);
}

public static class AkSoundEngine
{
    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID, uint in_uFlags = 0, AkCallbackManager.EventCallback in_pfnCallback = null, object in_pCookie = null)
    {
        return WwiseHost.Post(in_pszEventName, in_gameObjectID, in_uFlags, in_pfnCallback, in_pCookie);
    }

    public static void StopPlayingID(uint in_playingID) { WwiseHost.Stop(in_playingID); }

    public static AKRESULT GetSourcePlayPosition(uint in_PlayingID, out int out_puPosition)
    {
        var e = WwiseHost.Find(in_PlayingID);
        var ok = e != null && (e.Flags & (uint)AkCallbackType.AK_EnableGetSourcePlayPosition) != 0;
        out_puPosition = ok ? (int)(Math.Min(e.Position, e.Length) * 1000f) : 0;
        return ok ? AKRESULT.AK_Success : AKRESULT.AK_Fail;
    }

    public static AKRESULT SeekOnEvent(string in_pszEventName, GameObject in_gameObjectID, float in_fPercent, bool in_bSeekToNearestMarker, uint in_PlayingID)
    {
        // The nearest-marker flag is ignored here. Wwise snaps the seek to a marker when it is
        // set.
        return WwiseHost.Seek(in_pszEventName, in_gameObjectID, Mathf.Clamp01(in_fPercent), in_PlayingID) ? AKRESULT.AK_Success : AKRESULT.AK_Fail;
    }

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value) { return SetRTPCValue(in_pszRtpcName, in_value, null); }

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value, GameObject in_gameObjectID)
    {
        WwiseHost.Rtpcs[WwiseHost.Key(in_pszRtpcName, in_gameObjectID)] = in_value;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetState(string in_pszStateGroup, string in_pszState)
    {
        WwiseHost.States[in_pszStateGroup] = in_pszState;
        return AKRESULT.AK_Success;
    }
}

public class AkGameObj : MonoBehaviour
{
}

public class AkBank : MonoBehaviour
{
    public string bankName = "";
    [NonSerialized] private string _loaded;

    public void HandleEvent(GameObject in_gameObject)
    {
        if (string.IsNullOrEmpty(bankName) || _loaded == bankName) return;
        OnDestroy();
        WwiseHost.Banks.Add(_loaded = bankName);
    }

    private void OnDestroy()
    {
        if (_loaded != null) WwiseHost.Banks.Remove(_loaded);
        _loaded = null;
    }
}
