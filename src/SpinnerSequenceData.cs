/*
 * Asset describing one spinner sequence: the video path, audio bank, timeline, unskippable span
 * and fade timing, with all times in milliseconds, plus the name of the scene to load next.
 */
using UnityEngine;
using UnityEngine.Timeline;

public class SpinnerSequenceData : ScriptableObject
{
    [Tooltip("this is the full name and path relative to <...>/StreamingAssets/Video/")]
    public string Video;
    [Tooltip("Name of Wwise Audio Bank")]
    public string AkBankName;
    public TimelineAsset TimelineAsset;
    [Tooltip("Milliseconds")]
    public long UnskippableDuration;
    [Tooltip("Milliseconds from end of clip")]
    public int FadeOutTime = 1000;
    [Tooltip("Millisecond fade out duration.  Negative is default.")]
    public int FadeOutDuration = -1;

    public string NextScene;
}
