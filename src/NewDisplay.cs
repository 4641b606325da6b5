/*
 * Fills one news cell from a NewObject: an alternating background colour, title, text, an optional
 * link button, an elapsed-time label and an icon taken from a matching unit. The button opens the
 * item's link.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;

public class NewDisplay : MonoBehaviour
{
    public GameObject       Button;
    public Text             ButtonName;
    public Text             Title;
    public Text             Description;

    public Image            Background;
    public Image            Icon;
    public Color            NormalColor;
    public Color            AlternateColor;

    public Text             DateLabel;

    int                     id;

    NewObject               data;

    // Functions
    public void InitNew(int p_id, NewObject p_newObject)
    {
        id = p_id;

        // Even ids get NormalColor and odd ids AlternateColor, so consecutive rows alternate.
        if (id % 2 == 0)
        {
            Background.color = NormalColor;
        }
        else
        {
            Background.color = AlternateColor;
        }

        data = p_newObject;
        Title.text         = data.Title;
        Description.text   = data.Description;

        // The button shows only when both its label and its link are non-empty.
        if (!string.IsNullOrEmpty(data.ButtonName) && !string.IsNullOrEmpty(data.ButtonLink))
        {
            Button.SetActive(true);
            ButtonName.text = data.ButtonName;
        }
        else
        {
            Button.SetActive(false);
        }

        if (DateLabel != null)
        {
            long time = Utils.Timestamp() - data.PublishedTime;
            DateLabel.text = LanguageManager.GetStringForKey("defenselog.cell.date").Replace("[1]", TimerDisplay.StringForTime(time));
        }

        // The icon is the first unit whose name key equals IconName; with no match the sprite is
        // left as it was.
        UnitData unit = Session.AllUnits.Find(u => u.m_nameKey.Equals(data.IconName));
        if(unit != null)
            Icon.sprite = unit.m_icon;
    }

    // UI event
    public void OnButtonClick()
    {
        Application.OpenURL(data.ButtonLink);
    }
}
