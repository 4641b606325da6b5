using UnityEngine;


using MiniJSON;
using EVDENIX.Unity;

/// <summary>
/// Opens a replay: it fades the camera out, downloads the replay's data if it is not loaded yet,
/// then starts playback through Session.LoadReplay. If the download fails, it fades the camera back
/// in. The static _loader guards against a second download while one is running.
/// </summary>
public static class ReplayRequester
{
    static GameObject   _loader;
    static Replay       _replayRequested;

    public static void RequestReplayDetails (Replay p_replay)
    {
        // After the loader destroys itself, Unity's null comparison treats _loader as null, which
        // allows new requests again.
        if ( _loader == null && p_replay != null)
        {
            _replayRequested = p_replay;
            
            CameraFade.StartFade (FadeMode.Out, true, 0.2f);

            if (_replayRequested.DataLoaded == false)
            {
                LoadReplayDetails (_replayRequested);
            }
            else
            {
                // Data loaded earlier is reused without downloading it again.
                Session.LoadReplay (_replayRequested, false);
            }
        }
    }

    static void LoadReplayDetails (Replay p_replay)
    {
        _loader = new GameObject( "@ReplayDetailsLoader" );
        
        ReplayDetailsRequester replayDetails = _loader.AddComponent< ReplayDetailsRequester >();
        replayDetails.OnDetailsLoaded += OnReplayDetailsLoaded;
        replayDetails.LoadReplayDetails( p_replay ); 
    }

    static void OnReplayDetailsLoaded (Replay p_replay, bool p_success)
    {
        if (p_success && p_replay != null && p_replay.DataLoaded == true)
        {
            Session.LoadReplay (p_replay, false);
        }
        else
        {
            CameraFade.StartFade (FadeMode.In, true, 0.2f);
        }
	}
}
