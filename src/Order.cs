using UnityEngine;
using System;
using System.Collections.Generic;
using EVDENIX.Unity;

/// <summary>
/// Order edition event.
/// Send when the player click on the edit order buton in an order waypoint pop up
/// </summary>
public class OrderEditionEvent { }

/// <summary>
/// Order selection event.
/// Send when an order is selected
/// </summary>
public class OrderSelectionEvent { }

/// <summary>
/// Order.
/// Class containing the data of a squad order
/// </summary>
public class Order {

    private static GameObject _waypointPrefab;
    private static Order _selected;

    public DeployOption m_deployOption;
    public Vector3 m_destination;
    public bool m_waypointEnabled;               // If no waypoint, the destination is determined by the path between the squad position and the order position
    public Vector3 m_waypoint;
    public Transform m_transformDestination;
    public Transform m_transformWaypoint;
    public Timer m_timer;
    public TriggerType m_triggerType;
    public bool m_done;
    public bool m_dirty;
    private WeakReference _squad;

    /// <summary>
    /// The squad is held by WeakReference, so an order does not keep its squad alive; OwnerSquad
    /// returns null once the squad is collected.
    /// </summary>
    public Order(Squad p_squad) {
        _squad = new WeakReference(p_squad);
        m_timer = new Timer(0);
    }

    //-------------------------------------------------------------------
    //                               PROPERTIES
    //-------------------------------------------------------------------

    //-------------------------
    // Ressources
    //-------------------------
    private static GameObject WaypointPrefab {
        get {
            if (_waypointPrefab == null) {
                _waypointPrefab = Resources.Load("OrderWaypoint") as GameObject;
            }
            return _waypointPrefab;
        }
    }

    //-------------------------
    // Selected
    //-------------------------
    public static Order Selected {
        get {
            return _selected;
        }
        // The event fires only on a real change, so setting the same order again notifies nobody.
        set {
            if (_selected != value) {
                _selected = value;
                NotificationSystem.Publish(new OrderSelectionEvent());
            }
        }
    }

    //-------------------------
    // Squad
    //-------------------------
    public Squad OwnerSquad {
        get {
            if (_squad != null) {
                return _squad.Target as Squad;
            }
            return null;
        }
    }

    //-------------------------
    // JSON
    //-------------------------
    // Used to save or stream the data
    public string JSON {
        get {
            // Six fields joined by '_' in the order that Parse reads back. No field may contain
            // '_' or Parse splits it wrongly.
            string order = m_deployOption.ToString() + "_" + m_triggerType.ToString() + "_" + m_timer.m_triggerTime + "_" + m_destination.ToString() + "_" + m_waypointEnabled.ToString() + "_" + m_waypoint.ToString();
            return order;
        }
    }

    //-------------------------
    // Parse
    //-------------------------
    public void Parse(string p_order) {
        string[] content = p_order.Split('_');
        // Strings without exactly six fields are ignored and the order keeps its current values.
        // Bad fields throw from Enum, int or bool parsing.
        if (content.Length == 6) {
            m_deployOption = (DeployOption)Enum.Parse(typeof(DeployOption), content[0], true);
            m_triggerType = (TriggerType)Enum.Parse(typeof(TriggerType), content[1], true);
            m_timer = new Timer(int.Parse(content[2]));
            m_destination = Utils.ParseVector3(content[3]);
            m_waypointEnabled = bool.Parse(content[4]);
            m_waypoint = Utils.ParseVector3(content[5]);
        }
    }

    //-------------------------
    // RemoveWaypoint
    //-------------------------
    // Disable the waypoint
    // Display it / update it
    public void RemoveWaypoint(Squad p_squad) {
        m_waypointEnabled = false;
        UpdateWaypointTransform(p_squad);
        m_dirty = true;
    }

    //-------------------------
    // Remove
    //-------------------------
    // Destroy the waypoint
    public void Remove() {
        if (m_transformWaypoint != null) {
            UnityEngine.Object.Destroy(m_transformWaypoint.gameObject);
        }
    }

    //-------------------------
    // UpdateWaypointTransform
    //-------------------------
    // Instanciate the waypoint if it has not been done yet
    // Update its position
    public void UpdateWaypointTransform(Squad p_squad) {
        if (m_transformWaypoint == null) {
            GameObject prefab = WaypointPrefab;
            // The waypoint marker is created once and reused for later updates.
            GameObject go = GameObject.Instantiate(prefab, m_waypoint, Quaternion.identity) as GameObject;
            if (go != null) {
                m_transformWaypoint = go.transform;

                m_transformWaypoint.GetComponent<OrderEdition>().SetSquad(p_squad);
            }
        }

        if (m_transformWaypoint != null) {
            SkinnedMeshRenderer renderer = m_transformWaypoint.GetComponentInChildren<SkinnedMeshRenderer>();
            if (renderer != null && p_squad.m_hero != null) {
                renderer.material.SetColor("_ArmyColor", p_squad.m_hero.m_heroBannerColor);
            }
        }

        // If the waypoint is disabled, the marker is placed halfway along the navmesh path from
        // the squad to the destination.
        if (m_waypointEnabled) {
            m_transformWaypoint.position = m_waypoint;
        } else {
            // Use the middle of the path as the visual position for the waypoint
            NavMeshPath path = new NavMeshPath();
            NavMesh.CalculatePath(p_squad.Position, m_destination, -1, path);
            List<Vector3> points = new List<Vector3>();
            Utils.NormalizePath(path.corners, ref points);
            // Paths with fewer than two points leave the marker where it is.
            if (points.Count > 1) {
                m_transformWaypoint.position = iTween.PointOnPath(points.ToArray(), 0.5f);
            }
        }
    }

    //-------------------------
    // ShouldTrigger
    //-------------------------
    // Returns whether the order must launch its squad
    public bool ShouldTrigger() {
        if (!m_done) {
            if (m_triggerType == TriggerType.OnDetector) {
                // OnDetector orders always report ready until m_done is set.
                return true;
            } else if (m_triggerType == TriggerType.OnTimer) {
                return m_timer.ShouldTrigger();
            }
        }
        return false;
    }
}
