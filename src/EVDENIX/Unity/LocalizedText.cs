using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

namespace EVDENIX.Unity
{
    /// <summary>
    /// A subclass of Text that initializes itself according to the string table, given a key entered in the inspector
    /// </summary>
    [AddComponentMenu("UI/LocalizedText", 11)]
    public class LocalizedText : Text
    {
        /// <summary>
        /// Only when this is set do Awake, Localize and RevertKey act; otherwise the label keeps
        /// whatever text it holds.
        /// </summary>
        public bool m_Localized = false;

        private string m_key;
        private bool m_isLocalized;

        /// <summary>
        /// Before the first Localize the text itself is the key, so the current text is returned
        /// until a key has been stored.
        /// </summary>
        public string Key
        {
            get
            {
                if(!string.IsNullOrEmpty(m_key))
                {
                    return m_key;
                }

                return text;
            }
        }

        public bool IsLocalized { get { return m_isLocalized; } }

        private void Awake()
        {
            // An empty label is left alone so an empty string is never stored as the key.
            if (m_Localized && !string.IsNullOrEmpty(text))
            {
				Localize();
            }
        }

		private void OnDestroy()
		{
			// Putting the key back on destroy leaves the key, not the translation, in the
			// component's text.
			RevertKey();
		}

		/// <summary>
		/// Localize the text
		/// BEWARNING use this function when you spawn object outside editor.
		/// On editor, update mode change the way that Unity work, and *messed up* serialisation
		/// </summary>
		[ExecuteInEditMode]
		public void Localize()
		{
			if(m_Localized)
			{
				// The key is captured only once, so calling Localize again looks up the stored key
				// instead of the already translated text.
				if (string.IsNullOrEmpty(m_key))
				{
					m_key = text;
				}
				text = LanguageManager.GetStringForKey(m_key);
				m_isLocalized = true;
			}
		}

		/// <summary>
		/// Restore real localize text 
		/// BEWARNING use this function when you spawn object outside editor.
		/// On editor, update mode change the way that Unity work, and *messed up* serialisation
		/// </summary>
		[ExecuteInEditMode]
		public void RevertKey()
		{
			if (m_Localized)
			{
				// With no stored key the text stays as it is, but the label still counts as not
				// localized.
				if (!string.IsNullOrEmpty(m_key))
				{
					text = m_key;
				}

				m_isLocalized = false;
			}
		}

        /// <summary>
        /// Copy standard text component config to current localized text
        /// </summary>
        /// <param name="p_copyTextValue">Text component to copy from.</param>
        public void CopyValuesFromText(Text p_copyTextValue)
        {
            if (p_copyTextValue != null)
            {
                // Only the visible text is copied; a key already stored is kept and used by the
                // next Localize.
                text = p_copyTextValue.text;
                alignment = p_copyTextValue.alignment;
                color = p_copyTextValue.color;
                material = p_copyTextValue.material;
                font = p_copyTextValue.font;
                fontSize = p_copyTextValue.fontSize;
                fontStyle = p_copyTextValue.fontStyle;
                resizeTextForBestFit = p_copyTextValue.resizeTextForBestFit;
                resizeTextMaxSize = p_copyTextValue.resizeTextMaxSize;
                resizeTextMinSize = p_copyTextValue.resizeTextMinSize;
                supportRichText = p_copyTextValue.supportRichText;
            }
        }
    }
}
