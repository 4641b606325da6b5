/*
 * Converts context dictionaries to and from JSON-friendly values. GetDictionary maps each value
 * through GetValue, which turns enums into ints, collections into List<object>, vectors into their
 * ToString text and sequences into kSequenceIdKey followed by their id. ParseDictionary goes the
 * other way through ParseValue, turning such strings back into sequences or vectors and rebuilding
 * typed lists. Neither method changes its input.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public static class JSONContext
{
	//_____________________________________________________________
	public const string kSequenceIdKey = "@seqId:";

	//_____________________________________________________________
	private static object GetValue(object p_obj)
	{
		object result = null;

		// Values must not be null, because the type is read from the value itself.
		Type objType = p_obj.GetType();
		if (objType.IsEnum) 
		{
			result = (int)p_obj;
		}
		else if (objType == typeof(string)) 
		{
			// Strings are caught here before the IEnumerable branch, which would otherwise split
			// them into chars.
			result = p_obj as string;
		}
		else if (typeof(IEnumerable).IsAssignableFrom(objType)) 
		{
			List<object> list = new List<object>();
			foreach (var item in (IEnumerable)p_obj) 
			{
				list.Add ( GetValue(item) );
			}
			result = list;
		}
		else if (objType == typeof(Vector2) || objType == typeof(Vector3)) 
		{
			result = p_obj.ToString();
		}
		else if (objType == typeof(SequenceData)) 
		{
			result = kSequenceIdKey + ((SequenceData)p_obj).m_id;
		}
		else
		{
			result = p_obj;
		}

		return result;
	}

	//_____________________________________________________________
	public static Dictionary<string, object> GetDictionary(Dictionary<string, object> p_context)
	{
		Dictionary<string, object> result = new Dictionary<string, object>();
		
		foreach(string key in p_context.Keys)
		{
			result[key] = GetValue( p_context[key] );
		}

		return result;
	}

	//_____________________________________________________________
	public static Dictionary<string, object> ParseDictionary(IDictionary p_dictionary)
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();

		foreach(object key in p_dictionary.Keys)
		{
			dict[key.ToString()] = ParseValue( p_dictionary[key] );
		}

		return dict;
	}

	//_____________________________________________________________
	private static object ParseValue(object p_obj)
	{
		object result = null;
		
		Type objType = p_obj.GetType();
		if (objType.IsEnum) 
		{
			result = (int)p_obj;
		}
		else if (objType == typeof(string)) 
		{
			string txt = p_obj as string;
			// Any string containing the key is treated as a sequence reference; Replace strips
			// every copy of the key and the rest is passed on as the id.
			if( txt.Contains(kSequenceIdKey) )
			{
				result = SequenceSystem.GetSequence( txt.Replace(kSequenceIdKey, string.Empty) );
			}
			else 
			{
				Vector3 v3;
				Vector2 v2;
				
				if( EVDENIX.Unity.Utils.TryParseVector2(txt, out v2) )
				{
					result = v2;
				}
				else if( EVDENIX.Unity.Utils.TryParseVector3(txt, out v3) ) 
				{
					result = v3;
				}
				else
				{
					result = p_obj;
				}
			}
		}
		else if (typeof(IEnumerable).IsAssignableFrom(objType)) 
		{
			// The list's element type comes from the first parsed item, so an empty input yields
			// List<object>, and a later item of another type makes IList.Add throw.
			Type type = typeof(object);
			IEnumerator e = ((IEnumerable)p_obj).GetEnumerator();
			if( e.MoveNext() )
			{
				type = ParseValue(e.Current).GetType();
			}
			Type[] types = { type };
			IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType (types));
			foreach (var item in (IEnumerable)p_obj) 
			{
				list.Add ( ParseValue(item) );
			}
			result = list;
		}
		else
		{
			result = p_obj;
		}

		return result;
	}

}
