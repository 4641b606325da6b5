/*
 * Keeps named int, float and bool variables, each evaluated against a list of active mutagens. The
 * name lookup is built lazily on first access through Variables, or directly by InitWithBundle.
 * Adding or removing a mutagen re-evaluates only the variable named by that mutagen.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[System.Serializable]
public class VariableBundle
{
	// Fields

	[NonSerialized] private bool _init;

	public List<VariableInt> m_intVariables = new List<VariableInt>();
	public List<VariableFloat> m_floatVariables = new List<VariableFloat>();
	public List<VariableBool> m_boolVariables = new List<VariableBool>();

	private List<MutagenData> _mutagenActived = new List<MutagenData>();

	/// <summary>
	/// Built from the three lists whenever _init is false, which also holds for a freshly
	/// deserialized bundle.
	/// </summary>
	private Dictionary<string, IVariable> _variables = new Dictionary<string, IVariable>();

	// Properties

	private Dictionary<string, IVariable> Variables
	{
		get
		{
			if (!_init)
			{
				InitDictionary();
			}
			return _variables;
		}
	}

	// Methods

	private void InitDictionary()
	{
		// A repeated name keeps the last entry added, in int, float, bool order.
		for (int i=0; i<m_intVariables.Count; ++i)
		{
			VariableInt v = m_intVariables[i];
			v.Evaluate(_mutagenActived);
			_variables[v.m_name] = v;
		}
		for (int i=0; i<m_floatVariables.Count; ++i)
		{
			VariableFloat v = m_floatVariables[i];
			v.Evaluate(_mutagenActived);
			_variables[v.m_name] = v;
		}
		for (int i=0; i<m_boolVariables.Count; ++i)
		{
			VariableBool v = m_boolVariables[i];
			v.Evaluate(_mutagenActived);
			_variables[v.m_name] = v;
		}
		_init = true;
	}

	public void InitWithBundle(VariableBundle p_base)
	{
		if (p_base != null)
		{
			// Passing the bundle itself only rebuilds the lookup. Another bundle's mutagens are
			// copied, and copies of its int and float variables are appended to this bundle's
			// lists.
			if (p_base != this)
			{
				_mutagenActived = new List<MutagenData>(p_base._mutagenActived);
				for (int i=0; i<p_base.m_intVariables.Count; ++i)
				{
					m_intVariables.Add(new VariableInt(p_base.m_intVariables[i]));
				}
				for (int i=0; i<p_base.m_floatVariables.Count; ++i)
				{
					m_floatVariables.Add(new VariableFloat(p_base.m_floatVariables[i]));
				}
			}
			InitDictionary();
		}
	}

	public void SetDefaultValue(string p_key, float p_defaultValue) 
	{
		// Get returns null for an unknown key or a variable of another type, and then nothing
		// changes.
		VariableFloat v = Get(p_key) as VariableFloat;
		if (v != null) 
		{
			v.m_defaultValue = p_defaultValue;
			v.Evaluate(_mutagenActived);
		}
	}

	public void SetDefaultValue(string p_key, int p_defaultValue) 
	{
		VariableInt v = Get(p_key) as VariableInt;
		if (v != null) 
		{
			v.m_defaultValue = p_defaultValue;
		}
	}

	public IVariable Get(string p_key)
	{
		IVariable r = null;
		if (Variables.ContainsKey(p_key))
		{
			r = Variables[p_key];
		}
		return r;
	}
	
	public List<string> MutagensName()
	{
		List<string> r = new List<string>();
		for (int i = 0; i < _mutagenActived.Count; i++)
		{
			r.Add(_mutagenActived[i].m_name);
		}
		return r;
	}
	
	public bool Has(string p_key)
	{
		bool r = Variables.ContainsKey(p_key);
		return r;
	}
	
	public void AddMutagens(List<string> p_mutagenNames)
	{
		for (int i = 0; i < p_mutagenNames.Count; i++)
		{
			AddMutagen(p_mutagenNames[i]);
		}
	}
	
	public void AddMutagens(List<MutagenData> p_mutagens)
	{
		for (int i = 0; i < p_mutagens.Count; i++)
		{
			AddMutagen(p_mutagens[i]);
		}
	}
	
	public bool HasMutagen(string p_mutagenName)
	{
		// Matches by name, while AddMutagen and RemoveMutagen compare the MutagenData itself.
		return _mutagenActived.Exists(delegate(MutagenData p)
       	{
			return p.m_name.Equals(p_mutagenName);
       	} );
	}
	
	public void AddMutagen(string p_mutagenName)
	{
		AddMutagen(MutagenDataBase.Mutagen(p_mutagenName));
	}
	
	public void AddMutagen(MutagenData p_mutagen)
	{
		// Unknown names, which look up to null, and already active mutagens are ignored.
		if (p_mutagen != null && !_mutagenActived.Contains(p_mutagen))
		{
			_mutagenActived.Add(p_mutagen);
			
			// Uses _variables directly, so nothing is evaluated here before the lookup is built;
			// InitDictionary later evaluates every variable with the full mutagen list.
			if (_variables.ContainsKey(p_mutagen.m_variableName))
			{
				_variables[p_mutagen.m_variableName].Evaluate(_mutagenActived);
			}
		}
	}
	
	public void RemoveMutagen(string p_mutagenName)
	{
		MutagenData mg = MutagenDataBase.Mutagen(p_mutagenName);
		// An unknown or inactive mutagen leaves everything unchanged.
		if (mg != null && _mutagenActived.Contains(mg))
		{
			_mutagenActived.Remove(mg);
			
			if (_variables.ContainsKey(mg.m_variableName))
			{
				_variables[mg.m_variableName].Evaluate(_mutagenActived);
			}
		}
	}
}
