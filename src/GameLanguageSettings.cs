/*
 * Builds one button per language file found under Resources/Languages when a prefab is set,
 * ordered by SystemLanguage value. Each file name is split into words for storage, and the spaces
 * are removed again whenever the name is parsed as a SystemLanguage or used in a "lang."
 * localization key. Choosing a button sets the language, saves, reboots the session and
 * relocalizes texts under FadeEffect.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using EVDENIX.Unity;

public class GameLanguageSettings : MonoBehaviour
{
    public Transform m_buttonParent;
    public GameObject m_buttonPrefab;

    private List<string> _languageList = new List<string>();

    void Start()
    {
        TextAsset[] l_languages = Resources.LoadAll<TextAsset>("Languages/");
        // Inserts a space before a capital that starts a new word and between letters and
        // non-letters, so ChineseSimplified becomes Chinese Simplified.
        System.Text.RegularExpressions.Regex l_regex = new System.Text.RegularExpressions.Regex(@"
                (?<=[A-Z])(?=[A-Z][a-z]) |
                 (?<=[^A-Z])(?=[A-Z]) |
                 (?<=[A-Za-z])(?=[^A-Za-z])", System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace);

        for (int i = 0; i < l_languages.Length; ++i)
        {
            string l_name = l_languages[i].name;
            l_name = l_regex.Replace(l_name, " ");
            _languageList.Add(l_name);
        }

        _languageList.Sort((p_first, p_second) => 
        {
            // Enum.Parse throws if a file name, without spaces, is not a SystemLanguage member.
            int l_firstEnum = (int)System.Enum.Parse(typeof(SystemLanguage), p_first.Replace(" ", string.Empty));
            int l_secondEnum = (int)System.Enum.Parse(typeof(SystemLanguage), p_second.Replace(" ", string.Empty));
            return l_firstEnum.CompareTo(l_secondEnum);
        });

        CreateButtons();
    }

    void CreateButtons()
    {
        if (m_buttonPrefab != null)
        {
            for (int i = 0; i < _languageList.Count; ++i)
            {
                GameObject l_button = Instantiate(m_buttonPrefab) as GameObject;
                Text l_text = l_button.GetComponentInChildren<Text>();
                if (l_text != null)
                {
                    l_text.text = LanguageManager.GetStringForKey("lang." + _languageList[i].Replace(" ", string.Empty));
                }

                Button l_buttonComp = l_button.GetComponent<Button>();
                if (l_buttonComp != null)
                {
                    // Copies the index so each listener keeps its own value rather than the shared
                    // loop variable.
                    int l_index = i;
                    l_buttonComp.onClick.AddListener(() => { SelectLanguage(l_index); });
                }

                ButtonSpriteHelper l_helperSprites = l_button.GetComponent<ButtonSpriteHelper>();
                if (l_helperSprites != null)
                {
                    // The button whose name matches the current language is shown disabled.
                    bool l_isEnable = LanguageManager.CurrentLanguage.ToString() != _languageList[i];
                    l_helperSprites.SetButtonEnabled(l_isEnable);
                }

                l_button.transform.SetParent(m_buttonParent, false);
            }
        }
    }

    void SelectLanguage(int p_index)
    {
        string l_enumKey = _languageList[p_index];
        l_enumKey = l_enumKey.Replace(" ", string.Empty);
        SystemLanguage l_language = (SystemLanguage)System.Enum.Parse(typeof(SystemLanguage), l_enumKey);
        LanguageManager.SetLanguage(l_language);

        Session.UserCurrent.SaveLocal();
        Session.Reboot();

        GameObject l_menu = GameObject.Find("FadeEffect");
        // Includes inactive children, so hidden texts also pick up the new language.
        LocalizedText[] l_textList = l_menu.GetComponentsInChildren<LocalizedText>(true);
        for (int i = 0; i < l_textList.Length; ++i)
        {
            l_textList[i].Localize();
        }
    }
}
