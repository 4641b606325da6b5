using System;
using System.Collections.Generic;

/// <summary>
/// A named int of a unit (hp, armor, damage, leadership...). Its value is the default unless an
/// active mutagen names it: mutagens give the value itself, and the last one in the list wins, so
/// the evolution reached last decides.
/// </summary>
[Serializable]
public class VariableInt : IVariable
{
	public string m_name;
	public int m_defaultValue;

	[NonSerialized] private int _value;
	[NonSerialized] private bool _evaluated;

	public VariableInt()
	{
	}

	public VariableInt(VariableInt p_variable)
	{
		m_name = p_variable.m_name;
		m_defaultValue = p_variable.m_defaultValue;
	}

	/// <summary>
	/// The default until the first Evaluate; after that the value of the last Evaluate.
	/// </summary>
	public int Value
	{
		get { return _evaluated ? _value : m_defaultValue; }
	}

	public void Evaluate(List<MutagenData> p_mutagens)
	{
		_value = m_defaultValue;
		for (int i = 0; i < p_mutagens.Count; i++)
		{
			MutagenData mutagen = p_mutagens[i];
			if (mutagen.m_variableName == m_name)
			{
				_value = UnityEngine.Mathf.RoundToInt(mutagen.m_value);
			}
		}
		_evaluated = true;
	}
}
