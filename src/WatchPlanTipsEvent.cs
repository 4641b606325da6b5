/*
 * Event carrying the map whose plan tips video is being watched.
 */
using UnityEngine;

public class WatchPlanTipsEvent
{
    public Map m_map;


    public WatchPlanTipsEvent(Map p_map)
    {
        m_map = p_map;
    }
}
