// Stand-in for the Melee Weapon Trail plug-in: the trail component holds its emit flag and colour; nothing is drawn.
using UnityEngine;

public class MeleeWeaponTrail : MonoBehaviour
{
	public bool Emit;
	public Color m_color = Color.white;
}
