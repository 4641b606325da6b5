/*
 * Starts asynchronous Resources loads for requested paths. When each load finishes, it
 * instantiates and immediately destroys the asset once, then drops it from the queue. Paths are
 * deduplicated only while pending. A hidden GameObject that persists across scenes is created on
 * the first request and polls the queue in its Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabPreloader : MonoBehaviour
{
    private static GameObject _loader = null;

    private static List<ResourceRequest> _resources = new List<ResourceRequest>();
    private static List<string> _keys = new List<string>();

    private static void CreateLoader()
    {
        if (_loader == null)
        {
            _loader = new GameObject("PrefabPreloader", typeof(PrefabPreloader));
            _loader.hideFlags = HideFlags.HideInHierarchy;
            DontDestroyOnLoad(_loader);
        }
    }

    public static void RequestResource<T>(string p_path) where T : Object
    {
        if (!_keys.Contains(p_path))
        {
            _resources.Add(Resources.LoadAsync<T>(p_path));
            _keys.Add(p_path);

            CreateLoader();
        }        
    }

    private void Update()
    {
        // Walks backwards so RemoveAt doesn't shift entries not yet visited; the two lists stay
        // index-aligned.
        for(int i = _keys.Count - 1; i >= 0; i--)
        {
            string path = _keys[i];
            ResourceRequest res = _resources[i];

            if (res.isDone)
            {
                Object go = Instantiate(res.asset);
                DestroyImmediate(go);

                _resources.RemoveAt(i);
                _keys.RemoveAt(i);
            }
        }
    }
}
