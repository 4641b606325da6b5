/*
 * Builds the credits screen from the "credits" text resource. That resource is a JSON object whose
 * keys are localization keys for team titles and whose values are lists of names. For each team it
 * adds a vertical group under m_content holding a title Text and a two-column grid of name Texts,
 * all in m_font at m_fontSize.
 */
using UnityEngine;
using System.Collections.Generic;
using EVDENIX.Unity;
using MiniJSON;
using UnityEngine.UI;

public class CreditsDisplay : MonoBehaviour
{
	public RectTransform m_content;
	public Font m_font;
	public int m_fontSize = 25;
	public Color m_titleColor;

	public Vector2 m_gridCellSize = new Vector2(280, 70);
	public Vector2 m_gridSpacing = new Vector2(40, 0);

	void Start()
	{
		InstantiateCredits();
	}

	void InstantiateCredits()
	{
		string text = Resources.Load<TextAsset>("credits").text;

		Dictionary<string, object> data = Json.Deserialize(text) as Dictionary<string, object>;
		Debug.Log("text = " + text + " => " + data);

		// Invalid JSON builds nothing.
		if (data != null)
		{
			foreach (string team in data.Keys)
			{
				VerticalLayoutGroup teamGo = (new GameObject("Team", typeof(VerticalLayoutGroup), typeof(ContentSizeFitter))).GetComponent<VerticalLayoutGroup>();
				teamGo.transform.SetParent(m_content, false);

				teamGo.childForceExpandWidth = true;
				teamGo.childForceExpandHeight = false;
				// The fitter makes each team group's height follow its title and grid.
				teamGo.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
				teamGo.childAlignment = TextAnchor.UpperCenter;
				teamGo.padding = new RectOffset(0, 0, 40, 0);
				teamGo.spacing = 20;

				Text teamName = (new GameObject("Title", typeof(Text))).GetComponent<Text>();
				teamName.text = LanguageManager.GetStringForKey(team);
				teamName.font = m_font;
				teamName.fontSize = m_fontSize;
				// Only teams that list names get the title color; the others keep the Text default
				// color.
				if ((data[team] as List<object>).Count > 0)
					teamName.color = m_titleColor;
				teamName.alignment = TextAnchor.MiddleCenter;
				teamName.transform.SetParent(teamGo.transform, false);

				GridLayoutGroup grid = (new GameObject("Grid", typeof(GridLayoutGroup))).GetComponent<GridLayoutGroup>();
				grid.cellSize = m_gridCellSize;
				grid.spacing = m_gridSpacing;
				grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
				// Two fixed columns, so rows grow with the names: 5 names give 3 rows.
				grid.constraintCount = 2;
				grid.childAlignment = TextAnchor.MiddleCenter;

				Transform gridTrans = grid.transform;
				gridTrans.SetParent(teamGo.transform, false);

				foreach (object e in (data[team] as List<object>))
				{
					Text name = (new GameObject("Name", typeof(Text))).GetComponent<Text>();
					name.text = e.ToString();
					name.transform.SetParent(gridTrans, false);
					name.alignment = TextAnchor.MiddleCenter;
					name.font = m_font;
					name.fontSize = m_fontSize;
				}
			}
		}
	}

}
