/*
 * The event class only logs when constructed, and NavmeshInstance has no members.
 */
using UnityEngine;
using UnityEngine.UI;

using HexTiling;
public class SetNavmeshVisibilityEvent
{
	public SetNavmeshVisibilityEvent ()
	{
		Debug.Log ("Navmesh Visibility") ;
	}
}

[ExecuteInEditMode]
public class NavmeshInstance : MonoBehaviour
{

}
