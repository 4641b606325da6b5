// Stand-in for the Facebook SDK's loader side (FB.CompiledFacebookLoader, IFacebook, IOSFacebook,
// FBComponentFactory): the sign-in service can't be had, so the platform implementation answers
// "not signed in".
using UnityEngine;

namespace Facebook
{
	public interface IFacebook
	{
		bool IsLoggedIn { get; }
	}

	public class IOSFacebook : MonoBehaviour, IFacebook
	{
		public bool IsLoggedIn => false;
	}

	public class FB
	{
		public static IFacebook Facebook { get; private set; }
		public static bool IsLoggedIn => Facebook != null && Facebook.IsLoggedIn;

		// Put on a GameObject, the loader hands the platform implementation (fb) to FB, then goes away.
		public abstract class CompiledFacebookLoader : MonoBehaviour
		{
			protected virtual IFacebook fb => null;

			void Start()
			{
				Facebook = fb;
				Destroy(this);
			}
		}
	}

	public static class FBComponentFactory
	{
		// Platform components live on one hidden, persistent GameObject.
		public static T GetComponent<T>() where T : MonoBehaviour
		{
			GameObject go = GameObject.Find("UnityFacebookSDKPlugin");
			if (go == null)
			{
				go = new GameObject("UnityFacebookSDKPlugin");
				Object.DontDestroyOnLoad(go);
			}
			T component = go.GetComponent<T>();
			return component != null ? component : go.AddComponent<T>();
		}
	}
}
