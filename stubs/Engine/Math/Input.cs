// Stand-in for the Unity engine: Input, Touch, TouchPhase, KeyCode. There is no device here:
// no key or mouse button is pressed, no axis moves and there are no touches.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Only part of Unity's KeyCode set is here; the listed members carry the same numbers as in
	/// Unity, so casts between KeyCode and int agree.
	/// </summary>
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}

	public static class Input
	{
		public static bool multiTouchEnabled { get; set; } = true;
		public static Vector3 mousePosition => Vector3.zero;
		public static int touchCount => 0;
		public static Touch[] touches => new Touch[0];

		/// <summary>
		/// touchCount is always 0 in this stub, so every index throws; in Unity an index below
		/// Input.touchCount gives that touch.
		/// </summary>
		public static Touch GetTouch(int index) => throw new ArgumentOutOfRangeException(nameof(index), "Index out of bounds.");

		public static float GetAxis(string axisName) => 0f;
		public static bool GetKey(KeyCode key) => false;
		public static bool GetKeyDown(KeyCode key) => false;
		public static bool GetKeyUp(KeyCode key) => false;
		public static bool GetMouseButton(int button) => false;
		public static bool GetMouseButtonDown(int button) => false;
		public static bool GetMouseButtonUp(int button) => false;
	}
}
