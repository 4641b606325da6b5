using System;

/// <summary>
/// A named int of a unit (hp, armor, damage, leadership...); a mutagen's value is rounded.
/// </summary>
[Serializable]
public class VariableInt : Variable<int>
{
	public VariableInt()
	{
	}

	public VariableInt(VariableInt p_variable)
	{
		CopyFrom(p_variable);
	}

	protected override int FromMutagen(float p_value)
	{
		return UnityEngine.Mathf.RoundToInt(p_value);
	}
}
