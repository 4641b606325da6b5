using System;
using System.Collections.Generic;

/// <summary>
/// A named flag of a unit. Its value is the default unless an active mutagen names it: a mutagen
/// value other than 0 means true, and the last one in the list wins.
/// </summary>
[Serializable]
public class VariableBool : IVariable
{
	public string m_name;
	public bool m_defaultValue;

	[NonSerialized] private bool _value;
	[NonSerialized] private bool _evaluated;

	public VariableBool()
	{
	}

	public VariableBool(VariableBool p_variable)
	{
		m_name = p_variable.m_name;
		m_defaultValue = p_variable.m_defaultValue;
	}

	/// <summary>
	/// The default until the first Evaluate; after that the value of the last Evaluate.
	/// </summary>
	public bool Value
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
				_value = mutagen.m_value != 0f;
			}
		}
		_evaluated = true;
	}
}
