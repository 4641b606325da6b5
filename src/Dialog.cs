/*
 * Holds a dialog as an ordered list of steps stored as an asset, each with a left and a right
 * portrait, its text and an event name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class DialogStep
{
	public Sprite m_portraitLeft;

	public Sprite m_portraitRight;

	public string m_text;

	public string m_event;
}

public class Dialog : ScriptableObject
{
	public List<DialogStep> m_steps;
}
