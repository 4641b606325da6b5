// Stand-in for the Unity engine: text alignment and font style enums (used by UI text and layout groups).
namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
}
