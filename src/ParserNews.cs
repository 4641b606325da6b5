/*
 * Replaces the session's news with the entries of a news reply. The list is cleared before
 * refilling, and entries that fail NewObject.DictionaryIsValid are dropped, so only valid items
 * reach Session.AddNew. A reply without news reports false and keeps the old items.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public static class ParserNews
{
    public static void news(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("news"))
        {
            Session.ClearNews();

            IList l_newsList = p_response["news"] as IList;

            for (int i = 0; i < l_newsList.Count; ++i)
            {
                IDictionary l_newObjectData = l_newsList[i] as IDictionary;
                if (NewObject.DictionaryIsValid(l_newObjectData))
                {
                    NewObject l_newObject = new NewObject(l_newObjectData);

                    if (l_newObject != null)
                    {
                        Session.AddNew(l_newObject);
                    }
                }
            }

            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }
}
