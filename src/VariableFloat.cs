using System;
using System.Collections.Generic;

/// <summary>
/// A named float of a unit (speed, cooldown, coefficient...). Its value is the default unless an
/// active mutagen names it: mutagens give the value itself, and the last one in the list wins, so
/// the evolution reached last decides.
/// </summary>
[Serializable]
public class VariableFloat : IVariable
{
	public string m_name;
	public float m_defaultValue;

	[NonSerialized] private float _value;
	[NonSerialized] private bool _evaluated;

	public VariableFloat()
	{
	}

	public VariableFloat(VariableFloat p_variable)
	{
		m_name = p_variable.m_name;
		m_defaultValue = p_variable.m_defaultValue;
	}

	/// <summary>
	/// The default until the first Evaluate; after that the value of the last Evaluate.
	/// </summary>
	public float Value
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
				_value = mutagen.m_value;
			}
		}
		_evaluated = true;
	}
}
