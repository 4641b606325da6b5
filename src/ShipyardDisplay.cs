/*
 * Shows the number of unlocked turtles as the level of the linked upgrade display, set on `Start`
 * and again whenever `Init` is called.
 */
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.UI;

public class ShipyardDisplay : MonoBehaviour 
{
    public UpgradeDisplay m_upgradeDisplay;

    public void Start() {     
        Init ();
    }

    public void Init()
    {
        m_upgradeDisplay.SetLevel(Session.UserCurrent.NbTurtleUnlocked, false);
    }
}
