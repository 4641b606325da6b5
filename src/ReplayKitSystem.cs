/*
 * Records battles or replays with the ReplayKit plugin when the user has enabled recording, and
 * stores that setting in rec.dat as JSON. Battle messages arrive through NotificationSystem
 * HandleEvent methods. Recording starts at the observation phase of a live non-practice battle or
 * at the start of a watched replay, and it stops on exit or 1.5 seconds after results show. Plugin
 * callbacks set the recording flags, and a successful stop sets the static m_recordSuccess that
 * ReplayShare reads to offer sharing.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using MiniJSON;
using System.Collections.Generic;

public class ReplayKitRecordEndEvent
{
}

public class ReplayKitShareRecordEvent
{
}

public class ReplayKitSystem : MonoBehaviour
{
    public static bool m_recordSuccess = false;
    private static bool _recordEnabled;
    public static bool RecordEnabled 
    {
		get { return _recordEnabled; }
        set
        {
            _recordEnabled = value;
            // Every assignment writes the file at once, even when the value does not change.
            SaveLocal();
        }
	}

    private bool _recording;

    public static void LoadLocal()
    {
        _recordEnabled = false;

        string filePath = PathManager.PersistentDataPath + "rec.dat";
        if(File.Exists(filePath))
        {
            string serializeData = File.ReadAllText(filePath);

            IDictionary dict = Json.Deserialize(serializeData) as IDictionary;
	
            if(dict != null)
            {
                if(dict.Contains("record"))
                {
                    // bool.Parse accepts the True or False text that SaveLocal writes; a missing
                    // file or key leaves recording disabled.
                    _recordEnabled = bool.Parse(dict["record"].ToString());
                }
                
            }
	    }
    }

    public static void SaveLocal()
    {
        string filePath = PathManager.PersistentDataPath + "rec.dat";
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }

        Dictionary<string, string> dict = new Dictionary<string,string>();
        dict.Add("record", _recordEnabled.ToString());

        string serializeData = Json.Serialize(dict);
        File.WriteAllText(filePath, serializeData);
    }

    // Use this for initialization
    private IEnumerator Start()
    {
        // Waits frame by frame until PathManager is ready, because LoadLocal builds its file path
        // from PathManager.PersistentDataPath.
        do
        {
            yield return new WaitForEndOfFrame();
        } while (PathManager.IsInitialized == false);

        // NotificationSystem keeps only a weak reference, so there is no matching unsubscribe;
        // once this component is destroyed, its handlers are dropped on the next publish.
        NotificationSystem.Subscribe(this);

        LoadLocal();

        ISN_ReplayKit.ActionRecordStarted += HandleActionRecordStarted;
        ISN_ReplayKit.ActionRecordStoped += HandleActionRecordStoped;
        ISN_ReplayKit.ActionRecordInterrupted += HandleActionRecordInterrupted;
        ISN_ReplayKit.ActionShareDialogFinished += HandleActionShareDialogFinished;
	}

    void OnDestroy()
    {
        // The plugin events are static, so they must be removed here or they would keep calling a
        // destroyed component.
        ISN_ReplayKit.ActionRecordStarted -= HandleActionRecordStarted;
        ISN_ReplayKit.ActionRecordStoped -= HandleActionRecordStoped;
        ISN_ReplayKit.ActionRecordInterrupted -= HandleActionRecordInterrupted;
        ISN_ReplayKit.ActionShareDialogFinished -= HandleActionShareDialogFinished;
    }

    public void HandleEvent(BattleObservationPhaseEvent p_event)
    {
        m_recordSuccess = false;

        if (Session.State == UserState.PlayingActive && RecordEnabled && !Session.Practice)
        {
            ISN_Singleton<ISN_ReplayKit>.Instance.StartRecording(true);
        }
    }

    public void HandleEvent(BattleStartEvent p_event)
    {
        m_recordSuccess = false;

        if(Session.State == UserState.WatchingReplay && RecordEnabled)
        {
            ISN_Singleton<ISN_ReplayKit>.Instance.StartRecording(true);
        }
    }

    IEnumerator StopRecord(float p_delay)
    {
        yield return new WaitForSeconds(p_delay);

        // The delay can outlast the battle; if the session has left both states by then, no stop
        // is issued.
        if (Session.State == UserState.PlayingActive || Session.State == UserState.WatchingReplay)
        {
            // _recording is only set by a successful start callback, so a stop is never sent for a
            // recording that did not begin.
            if (RecordEnabled && _recording)
            {
                _recording = false;
                ISN_Singleton<ISN_ReplayKit>.Instance.StopRecording();
            }
        }
    }

    public void HandleEvent(BattleExitEvent p_event)
    {
        StartCoroutine(StopRecord(0));
    }

    public void HandleEvent(BattleResultDisplayEvent p_event)
    {
        StartCoroutine(StopRecord(1.5f));
    }

    public void HandleEvent(ReplayKitShareRecordEvent p_event)
    {
        if (RecordEnabled && m_recordSuccess)
        {
            ISN_Singleton<ISN_ReplayKit>.Instance.ShowVideoShareDialog();
        }
    }

    void HandleActionRecordStarted(ISN_Result res)
    {
        if (res.IsSucceeded)
        {
            _recording = true;
        }
        else
        {
            Debug.Log("Record start failed: " + res.Error.Description);
        }
    }

    void HandleActionRecordInterrupted(ISN_Error error)
    {
        Debug.Log("Video was interrupted with error: " + error.Description);
    }

    void HandleActionRecordStoped(ISN_Result res)
    {
        if(!res.IsSucceeded)
        {
            m_recordSuccess = false;
            Debug.Log("Error: " + res.Error.Description);
        }
        else
        {
            m_recordSuccess = true;
            NotificationSystem.Publish(new ReplayKitRecordEndEvent());
        }
    }

    void HandleActionShareDialogFinished(ReplayKitVideoShareResult res)
    {
        if (res.Sources.Length == 0)
            Debug.Log("User declined video sharing!");
    }

}
