/*
 * Drives two UI images' fill amounts from one fraction, which Unity clamps to 0–1, starting both
 * empty; either image may be left unassigned.
 */
using UnityEngine;

public class ActiveChargeDisplay : MonoBehaviour
{

    public UnityEngine.UI.Image m_chargeLit;
    public UnityEngine.UI.Image m_chargeUnlit;

	// Use this for initialization
	void Start ()
	{
	    SetCharge(0f);
    }
	
	public void SetCharge(float p_percent)
    {
        if(m_chargeLit != null)
        {
            m_chargeLit.fillAmount = p_percent;
        }
        if(m_chargeUnlit != null)
        {
            m_chargeUnlit.fillAmount = p_percent;
        }

    }
}
