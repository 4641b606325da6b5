using System.Collections.Generic;

/// <summary>
/// A named variable of a VariableBundle (VariableInt, VariableFloat, VariableBool); Evaluate
/// recomputes its value from the active mutagens.
/// </summary>
public interface IVariable
{
    void Evaluate(List<MutagenData> p_mutagens);
}
