/*
 * Keeps a button's interactable flag and its Image sprite in step: the Interactable setter and
 * Start both go through SetButtonEnabled, which stores the flag, sets interactable and swaps the
 * sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSpriteHelper : MonoBehaviour
{
	public Sprite m_enabledSprite;

	public Sprite m_disabledSprite;

	public Button m_button;

	[SerializeField]
	private bool _buttonInteractable = true;

	public bool Interactable
	{
		get
		{
			return _buttonInteractable;
		}
		set
		{
			_buttonInteractable = value;
			SetButtonEnabled(_buttonInteractable);
		}
	}

	public void Start()
	{
		SetButtonEnabled(_buttonInteractable);
	}

	public void SetButtonEnabled(bool p_flag)
	{
		// With no button assigned, p_flag is not stored, so Interactable keeps its previous value.
		if (m_button != null)
		{
			_buttonInteractable = p_flag;
			m_button.interactable = p_flag;
			// The sprite swap only applies when the target graphic is an Image; other graphics
			// keep their look.
			Image image = m_button.targetGraphic as Image;
			if (image != null)
			{
				if (p_flag)
				{
					image.sprite = m_enabledSprite;
				}
				else
				{
					image.sprite = m_disabledSprite;
				}
			}
		}
	}
}
