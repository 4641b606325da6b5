/*
 * Samples the terrain area under a unit ten times a second. It raycasts down onto colliders in the
 * "MapArea" layer and matches the hit collider's tag against the configured area IDs. When the
 * area changes, it publishes a MapAreaEvent and triggers the unit's "MapAreaUpdate" sequence
 * event. Area exposes the current settings and falls back to the first configured area.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Payload published when a unit enters a different map area.
/// </summary>
public class MapAreaEvent
{
    public Unit m_unit;
    public MapAreaSetting m_area;

    public MapAreaEvent(Unit p_unit, MapAreaSetting p_area)
    {
        m_unit = p_unit;
        m_area = p_area;
    }
}

public class UnitMapArea : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances and built once on first access; keys are area IDs as strings.
    /// </summary>
    private static Dictionary<string, MapAreaSetting> _dicMapArea;
    /// <summary>
    /// Layer bitmask for the raycast, recomputed by each instance's Awake.
    /// </summary>
    private static int _layer = 0;
    /// <summary>
    /// The ray starts 5 units above the unit and runs 10 units down, so it finds area colliders up
    /// to 5 units below the unit.
    /// </summary>
    private static Vector3 _offset = new Vector3(0f, 5f, 0f);

    public Unit m_unit;

    private MapAreaSetting _area;
    public MapAreaSetting Area
    {
        get
        {
            if (_area == null)
            {
                // Before the first sample, the first configured area is the default.
                _area = Session.Data.m_areas[0];
            }
            return _area;
        }
    }

    public static Dictionary<string, MapAreaSetting> DicMapArea
    {
        get
        {
            if (_dicMapArea == null)
            {
                _dicMapArea = new Dictionary<string, MapAreaSetting>();
                foreach (MapAreaSetting area in Session.Data.m_areas)
                {
                    // Dictionary.Add throws if two areas share the same ID string.
                    _dicMapArea.Add(area.m_ID.ToString(), area);
                }
            }
            return _dicMapArea;
        }
    }

    void Awake()
    {
        _layer = 1 << LayerMask.NameToLayer("MapArea");
    }

    void Start()
    {
        if (Session.State == UserState.EditingActive)
        {
            // Area tracking is removed entirely in the active editing state.
            Destroy(this);
        }
        else
        {
            StartCoroutine(UpdateMapArea());
        }
    }

    void OnDestroy()
    {
        StopAllCoroutines();
    }

    IEnumerator UpdateMapArea()
    {
        while (true)
        {
            if (m_unit != null && m_unit.m_transform != null)
            {
                MapAreaSetting previousArea = _area;

                RaycastHit hit;

                if (Physics.Raycast(m_unit.m_transform.position + _offset, -Vector3.up, out hit, 10f, _layer))
                {
                    string val = hit.transform.tag;

                    if (DicMapArea.ContainsKey(val))
                    {
                        _area = DicMapArea[val];
                    }
                    else
                    {
                        _area = Session.Data.m_areas[0];
                    }
                }
                else
                {
                    _area = Session.Data.m_areas[0];
                }

                // Only changes are reported; the first sample reports too, unless Area was read
                // earlier and its default matches.
                if (previousArea != _area)
                {
                    NotificationSystem.Publish(new MapAreaEvent(m_unit, _area));

                    SequenceSystem.TriggerEvent(m_unit, "MapAreaUpdate");
                }
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

}
