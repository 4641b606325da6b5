// Stand-in for the Unity engine: immediate-mode GUI with no display (nothing is drawn or clicked).
namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal readonly string m_Kind;
		internal readonly float m_Value;
		internal GUILayoutOption(string kind, float value) { m_Kind = kind; m_Value = value; }
	}

	public static class GUI
	{
		public static void Box(Rect position, string text) { }
		// Never clicked.
		public static bool Button(Rect position, string text) => false;
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) => new GUILayoutOption("Width", width);
		public static GUILayoutOption Height(float height) => new GUILayoutOption("Height", height);
		public static void Space(float pixels) { }
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		// Nothing scrolls: the position comes back unchanged.
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
		public static void EndScrollView() { }
	}
}
