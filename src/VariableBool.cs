using System;

/// <summary>
/// A named flag of a unit; a mutagen value other than 0 means true.
/// </summary>
[Serializable]
public class VariableBool : Variable<bool>
{
	protected override bool FromMutagen(float p_value)
	{
		return p_value != 0f;
	}
}
