/*
 * Gives the compiled Facebook loader an IOSFacebook component from the factory.
 */
using UnityEngine;

namespace Facebook
{
	public class IOSFacebookLoader : FB.CompiledFacebookLoader
	{
		protected override IFacebook fb { get { return FBComponentFactory.GetComponent<IOSFacebook>(); } }
	}
}
