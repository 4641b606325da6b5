// Stand-in for Stan's Assets' singleton bases (SA_Singleton<T>, ISN_Singleton<T>): MonoBehaviour singletons
// found in the scene or created on first access, kept across scenes (DontDestroyOnLoad).
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T _instance;

	public static T instance
	{
		get
		{
			if (_instance == null) _instance = FindObjectOfType<T>();
			if (_instance == null)
			{
				GameObject go = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<T>();
			}
			return _instance;
		}
	}

	public static T Instance => instance;
}

public abstract class ISN_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	public static T Instance => SA_Singleton<T>.instance;
}
