/*
 * Instantiates the assigned popup prefab and shows it through PopupSystem with the configured blur
 * mode.
 */
using UnityEngine;

public class OpenPopup : MonoBehaviour 
{
    public GameObject m_popup;
    public BlurMode m_blurMode = BlurMode.Normal;

    public void Open()
    {
        PopupSystem.CreateAndShowPopup(m_popup, m_blurMode);
    }
}
