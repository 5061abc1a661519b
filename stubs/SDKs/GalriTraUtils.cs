// Stand-in for the rewarded-video service (global GalriTraUtils). The first instance is THIS and
// the only one that works: it "loads" a video LoadSeconds of game time after it starts and after
// each close; showing a loaded video prints, raises rewarded then closed, and clears isVideoLoaded.
using System;
using UnityEngine;
using UnityStubs;

public class GalriTraUtils : MonoBehaviour
{
    const float LoadSeconds = 3f;
    const string Placement = "rewarded";

    public static GalriTraUtils THIS;

    public event Action<string> acVideoLoaded;
    public event Action<string, string> acVideoLoadFailed;
    public event Action<string> acVideoClosed;
    public event Action<string, string, float> acVideoRewarded;

    [NonSerialized] public bool isVideoLoaded;
    [NonSerialized] float loadAt = -1f;

    void Awake()
    {
        if (THIS != null) return;
        THIS = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        if (THIS == this) loadAt = Time.time + LoadSeconds;
    }

    void Update()
    {
        if (THIS != this || isVideoLoaded || loadAt < 0f || Time.time < loadAt) return;
        loadAt = -1f;
        isVideoLoaded = true;
        SdkLog.Print("GalriTraUtils", "video loaded");
        acVideoLoaded?.Invoke(Placement);
    }

    internal void ShowVideo(string adUnitId)
    {
        string unit = string.IsNullOrEmpty(adUnitId) ? Placement : adUnitId;
        if (!isVideoLoaded)
        {
            SdkLog.Print("GalriTraUtils", "show failed: no video loaded");
            acVideoLoadFailed?.Invoke(unit, "no video loaded");
            return;
        }
        SdkLog.Print("GalriTraUtils", "showing rewarded video " + unit);
        isVideoLoaded = false;
        loadAt = Time.time + LoadSeconds;
        acVideoRewarded?.Invoke(unit, "reward", 1f);
        acVideoClosed?.Invoke(unit);
    }
}
