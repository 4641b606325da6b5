/*
 * Asset that stores a serialized list of class name strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DocumentationSetting : ScriptableObject
{
	public List<string> m_classNameList;
}
