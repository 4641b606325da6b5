/*
 * Holds per-map settings as an asset and provides static helpers that turn a screen point into a
 * hit on the ground plane and then into the nearest NavMesh position.
 */
using UnityEngine;

[System.Serializable]
public class Map : ScriptableObject
{
    /// <summary>
    /// Horizontal plane through the origin, used for every screen-to-map conversion.
    /// </summary>
    private static Plane _groundPlane = new Plane(Vector3.up, Vector3.zero);

    /************************************ Fields ***************/
    public string m_nameKey;
    public Sprite m_icon;
    public EnvironmentType m_defaultEnvironment;
    public string m_videoHint;
    public string m_youtubeHint;
    public bool m_isPassiveMap = true;
    public int m_time = 65;
    public Color m_sunColor = Color.black;

    /************************************ Public API ***************/
    public static Vector3 MapPositionFromInput(Vector2 p_screenPoint)
    {
        float distance;
        Ray ray = Camera.main.ScreenPointToRay(p_screenPoint);
        _groundPlane.Raycast(ray, out distance);
        Vector3 point = ray.GetPoint(distance);
        return point;
    }

    public static Vector3 NavMeshPositionFromInput(Vector2 p_screenPoint)
    {
        Vector3 positionInMap = MapPositionFromInput(p_screenPoint);
        return NavMeshPositionFromMapPosition(positionInMap);
    }

    public static Vector3 NavMeshPositionFromMapPosition(Vector3 p_mapPosition, string p_maskName = null)
    {
        // -1 sets every bit, so all areas are sampled unless a named area narrows the mask to its
        // single bit.
        int mask = -1;
        if (!string.IsNullOrEmpty(p_maskName))
        {
            mask = 1 << UnityEngine.NavMesh.GetNavMeshLayerFromName(p_maskName);
        }

        UnityEngine.NavMeshHit hit;
        // Searches within 50 units; if nothing is found, the map position is returned unchanged.
        if (UnityEngine.NavMesh.SamplePosition(p_mapPosition, out hit, 50, mask))
        {
            return hit.position;
        }

        return p_mapPosition;
    }
}
