/*
 * Attribute that attaches a name and a description to a method, at most once per method; both stay
 * settable after construction.
 */
using System;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public sealed class Documentation : Attribute
{
	string _name;
	string _description;

	public Documentation(string _name, string _desc)
	{
		Name = _name;
		Description = _desc;
	}

	public string Name
	{
		get
		{
			return _name;
		}
		set
		{
			_name = value;
		}
	}

	public string Description
	{
		get
		{
			return _description;
		}
		set
		{
			_description = value;
		}
	}

}
