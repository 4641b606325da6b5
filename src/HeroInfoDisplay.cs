/*
 * Turns this popup into a hero-unlock popup: it renames its Popup component, shows the validate
 * button and destroys the listed close buttons and Button components.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HeroInfoDisplay : MonoBehaviour
{
    #region Constructor

    #endregion

    #region Properties

    public GameObject m_validateButton;
    public List<GameObject> m_closeButtons;
    public List<Button> m_deactivateButton;
    #endregion



    #region Fonctions
    void Start()
    {

    }

    public void Init()
    {
        Popup _popup = GetComponent<Popup>();

        if (_popup != null)
        {
            _popup.m_name = "UnlockHero";
        }
        m_validateButton.SetActive(true);
        for( int i =0;i < m_deactivateButton.Count;i ++)
        {
            // Only the Button components are destroyed here, so their GameObjects remain.
            Destroy(m_deactivateButton[i]);
        }
        for( int i =0;i < m_closeButtons.Count;i ++)
        {
            // Whole GameObjects are destroyed here, unlike the loop above.
            Destroy(m_closeButtons[i]);
        }
    }
    #endregion
}
