/*
 * Reopens plan editing for the current map: Start hides the object unless the player owns an
 * outpost on that map. Open rechecks ownership, restores the selected plan index from the current
 * replay when one exists, logs the Edit Plan screen and loads the outpost.
 */
using UnityEngine;

public class OpenPlan : MonoBehaviour {

    private void Start() {
        if (Session.MapCurrent == null || !OwnOutpost(Session.MapCurrent)) {
            gameObject.SetActive(false);
        }
    }

    private bool OwnOutpost(Map p_map) {
        bool own = false;
        Outpost outpost = StagesContainer.Outposts.Find(o => o.Data.m_mapNameKey == p_map.m_nameKey && o.Owner == OutpostOwner.Me);
        if (outpost != null) {
            own = true;
        }
        return own;
    }

    public void Open() {
        if (Session.MapCurrent != null) {
            if (OwnOutpost(Session.MapCurrent)) {
                if (Session.ReplayCurrent != null) {
                    Session.UserCurrent.IndexPlanSelected = Session.ReplayCurrent.m_index;
                }
                GoogleAnalyticsV3.getInstance().LogScreen("Edit Plan");
                Session.LoadUserOutpost(Session.MapCurrent);
            }
        }
    }
}
