/*
 * Exposes the last instance to run Awake; Instance is null before any has.
 */
using UnityEngine;

public class CoroutineContainer : MonoBehaviour
{
	public static CoroutineContainer instance = null;
	public static CoroutineContainer Instance {
		get {
			return instance;
		}
	}

	void Awake()
	{
		instance = this;
	}
}
