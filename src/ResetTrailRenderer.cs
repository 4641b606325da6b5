/*
 * Each time the object is enabled, it clears the trails of every active child TrailRenderer.
 */
using UnityEngine;

public class ResetTrailRenderer : MonoBehaviour {

    void OnEnable()
    {
        TrailRenderer[] l_trails = GetComponentsInChildren<TrailRenderer>();
        for (int i = 0; i < l_trails.Length; ++i)
        {
            l_trails[i].Clear();
        }
    }
}
