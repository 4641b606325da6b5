/*
 * Keeps named dictionaries in a static map that outlives scenes. GetContext creates an empty
 * dictionary for an unknown name and hands back that same dictionary afterwards, so every holder
 * sees the others' changes. DeleteContext and ClearAllContexts drop entries, so the next
 * GetContext call returns a new, empty dictionary. A null name throws ArgumentNullException.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;


public static class SharedContext
{

    static Dictionary<string, Dictionary<string, object>> _contexts = new Dictionary<string, Dictionary<string, object>>();

    static public Dictionary<string, object> GetContext(string p_name)
    {
        Dictionary<string, object> returnDictionary = null;
        if (_contexts.ContainsKey(p_name))
        {
            returnDictionary = _contexts[p_name];
        }
        else
        {
            returnDictionary = new Dictionary<string, object>();
            _contexts[p_name] = returnDictionary;
        }
        return returnDictionary;
    }

    static public void DeleteContext(string p_name)
    {
        _contexts.Remove(p_name);
    }

    static public void ClearAllContexts()
    {
        _contexts.Clear();
    }
}
