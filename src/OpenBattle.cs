/*
 * Stores a plan id and battle, then passes both to the battle confirmation popup on launch.
 */
using UnityEngine;

public class OpenBattle : MonoBehaviour {
	
	string _planId = null;
	IBattle _battle = null;

	public void SetBattle(string p_planId, IBattle p_battle)
	{
		_planId = p_planId;
		_battle = p_battle;
	}

	public void Launch()
	{
		WorldMapPopup.OpenConfirmBattle(transform, _planId, _battle, 60);
	}
}
