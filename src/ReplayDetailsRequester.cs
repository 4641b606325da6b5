/*
 * Downloads a replay's data file from m_fileUrl, then decrypts it, decompresses it and hands the
 * parsed JSON to Replay.LoadData. The component reports through OnDetailsLoaded exactly once and
 * then destroys its own GameObject on every path, so each instance serves a single request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using MiniJSON;

public class ReplayDetailsRequester : MonoBehaviour
{
    /// <summary>
    /// Must be subscribed before LoadReplayDetails is called, since every path invokes it without a
    /// null check.
    /// </summary>
    public System.Action<Replay, bool>    OnDetailsLoaded;

    public void LoadReplayDetails (Replay p_replay)
    {
        if ( p_replay != null && !string.IsNullOrEmpty( p_replay.m_fileUrl ) )
        {
            StartCoroutine( LoadDetails ( p_replay ) );
        }
        else
        {
            OnDetailsLoaded (p_replay, false);
            Destroy( gameObject );
        }
    }

    void OnDestroy ()
    {
        StopAllCoroutines ();
    }

    IEnumerator LoadDetails (Replay p_replay)
    {
        WWW loadFile = new WWW ( p_replay.m_fileUrl );
        yield return loadFile;

        if ( loadFile.error == null ) 
        {
            bool loaded = false;
            // Any failure while decrypting, decompressing or loading is logged and reported as
            // false instead of stopping the callback.
            try
            {
                var decryptedData = CryptoSystem.DecryptionBytes(loadFile.bytes); 

                string data = EVDENIX.Unity.GzipUtil.Uncompress(decryptedData);

                p_replay.LoadData(Json.Deserialize( data ) as IDictionary);
                loaded = true;
            }
            catch (System.Exception e)
            {
                Debug.LogException( e );
            }

            OnDetailsLoaded (p_replay, loaded);
            Destroy( gameObject );
        }
        else
        {
            OnDetailsLoaded (p_replay, false);
            Destroy( gameObject );
        }
    }
}
