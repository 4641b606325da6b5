using System;
using System.Collections.Generic;

/// <summary>
/// A named value of a unit. Its value is the default unless an active mutagen names it: mutagens
/// give the value itself, and the last one in the list wins, so the evolution reached last decides.
/// </summary>
[Serializable]
public abstract class Variable<T> : IVariable
{
	public string m_name;
	public T m_defaultValue;

	[NonSerialized] private T _value;
	[NonSerialized] private bool _evaluated;

	protected void CopyFrom(Variable<T> p_variable)
	{
		m_name = p_variable.m_name;
		m_defaultValue = p_variable.m_defaultValue;
	}

	/// <summary>
	/// The default until the first Evaluate; after that the value of the last Evaluate.
	/// </summary>
	public T Value
	{
		get { return _evaluated ? _value : m_defaultValue; }
	}

	// The variable's value for a mutagen's value.
	protected abstract T FromMutagen(float p_value);

	public void Evaluate(List<MutagenData> p_mutagens)
	{
		_value = m_defaultValue;
		for (int i = 0; i < p_mutagens.Count; i++)
		{
			MutagenData mutagen = p_mutagens[i];
			if (mutagen.m_variableName == m_name)
			{
				_value = FromMutagen(mutagen.m_value);
			}
		}
		_evaluated = true;
	}
}
