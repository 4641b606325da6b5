/*
 * Pressing Space flips each non-null object's own active flag, so objects that start in mixed
 * states stay mixed.
 */
using UnityEngine;

public class DisableUI : MonoBehaviour
{
	public GameObject[] Objects = new GameObject[0] ;


	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Space))
		{
			foreach (GameObject anObject in Objects)
			{
				if (anObject != null)
				{
					anObject.SetActive(! anObject.activeSelf) ;
				}

			}
		}
	}
}
