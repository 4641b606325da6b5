/*
 * Lazily provides one shared component of type T. The first Instance read searches the scene; if
 * none is found, it creates a GameObject that persists across scenes and adds T. Later reads
 * return the cached instance.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;
	
	private static object _lock = new object();
	
	public static T Instance
	{
		get
		{
			lock (_lock)
			{
				if (_instance == null)
				{
					_instance = (T)FindObjectOfType(typeof(T));

					if (_instance == null)
					{
						GameObject singleton = new GameObject("(singleton) " + typeof(T).ToString());
						_instance = singleton.AddComponent<T>();
						DontDestroyOnLoad(singleton);
					}
				}

				return _instance;
			}
		}
	}
}
