/*
 * Holds references to a popup's title and body Text components and has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupTexts : MonoBehaviour
{
	public Text m_title;
	public Text m_text;
}
