using System;

/// <summary>
/// A named float of a unit (speed, cooldown, coefficient...).
/// </summary>
[Serializable]
public class VariableFloat : Variable<float>
{
	public VariableFloat()
	{
	}

	public VariableFloat(VariableFloat p_variable)
	{
		CopyFrom(p_variable);
	}

	protected override float FromMutagen(float p_value)
	{
		return p_value;
	}
}
