/*
 * Holds one news item built from a parsed dictionary, and checks beforehand that a dictionary has
 * every required key.
 */
using UnityEngine;
using System.Collections.Generic;
using EVDENIX.Unity;
using System;
using System.Collections;

public class NewObject
{
    public string                       Title;
    public string                       Description;
    public string                       IconName;
    public string                       ButtonName;
    public string                       ButtonLink;
    public long                         PublishedTime;

    // Constructors
    public NewObject(System.Collections.IDictionary p_dic)
    {
        ParseData(p_dic);
    }

    /// <summary>
    /// Keys that DictionaryIsValid requires; ParseData reads the same six keys.
    /// </summary>
    static List<string>                 _mandatoryKeys = new List<string> { "title", "text", "icon", "button", "button_link", "published_at" };

    // Functions
    public void ParseData(System.Collections.IDictionary p_dic)
    {
        // Each field is set only when its value is non-null, otherwise it keeps its default.
        if (p_dic["title"] != null)
        {
            Title = p_dic["title"].ToString();
        }

        if (p_dic["text"] != null)
        {
            Description = p_dic["text"].ToString();
        }

        if (p_dic["icon"] != null)
        {
            IconName = p_dic["icon"].ToString();
        }

        if (p_dic["button"] != null)
        {
            ButtonName = p_dic["button"].ToString();
        }

        if (p_dic["button_link"] != null)
        {
            ButtonLink = p_dic["button_link"].ToString();
        }

        if (p_dic["published_at"] != null)
        {
            // The value is converted to text and parsed as a long, so a non-numeric value throws
            // FormatException.
            PublishedTime = long.Parse(p_dic["published_at"].ToString());
        }
    }

    // Static Functions
    public static bool DictionaryIsValid(System.Collections.IDictionary p_dictionary)
    {
        // All keys are checked without stopping early, so every missing key is logged; missing
        // "icon" and "button" gives two errors and false.
        bool valid = true;
        for (int i = 0; i < _mandatoryKeys.Count; i++)
        {
            string key = _mandatoryKeys[i];
            if (!p_dictionary.Contains(key))
            {
                Debug.LogError("Missing : " + key);
                valid = false;
            }
        }

        return valid;
    }
}
