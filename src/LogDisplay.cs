/*
 * Shows an on-screen debug log when TrackingAnalytics.Debug is set. Log appends text and a
 * separator to a static buffer shared by every instance. OnGUI draws that buffer in a scroll box
 * that can be folded down to a small button.
 */
using System;
using UnityEngine;

public class LogDisplay : MonoBehaviour
{
	static          string _text = string.Empty;
	/// <summary>
	/// Static, so folding the box applies to every LogDisplay instance.
	/// </summary>
	static          bool   _fold;
	private         string _instanceText;
	private Vector2 scrollPosition;
	
	public static void Log(string p_text)
	{
		_text = _text + p_text + "\n-----------\n";
	}

	private void OnGUI()
	{
		if (TrackingAnalytics.Debug)
		{
			// When new text has arrived and the box is open, the scroll position is set to the end
			// so the latest entry is visible.
			if (_instanceText != _text)
			{
				_instanceText = _text;

				if (!_fold)
				{
					scrollPosition.x = 0;
					scrollPosition.y = float.MaxValue;
				}
			}
		
			if (!_fold)
			{
				GUI.Box(new Rect(10, 10, 400, 200), String.Empty);
		
				GUILayout.BeginHorizontal();
				GUILayout.Space(25);
				GUILayout.BeginVertical();
				GUILayout.Space(25);
		
				scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Width(370), GUILayout.Height(170));

				GUILayout.Label(_text);

				GUILayout.EndScrollView();
		
				GUILayout.EndVertical();
				GUILayout.EndHorizontal();

				if (GUI.Button(new Rect(10, 10, 20, 20), "Ʌ"))
				{
					_fold = true;
				}
			}
			else
			{
				GUI.Box(new Rect(10, 10, 20, 20), String.Empty);
				if (GUI.Button(new Rect(10, 10, 20, 20), "V"))
				{
					_fold = false;
				}
			}
		}
	}
}
