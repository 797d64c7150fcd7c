using System;

/// <summary>
/// A named value shown in the debug console's watch window (DebugConsole.RegisterWatchVar).
/// </summary>
public class WatchVarBase
{
	public string Name;
	protected object _value;

	public WatchVarBase(string name)
	{
		Name = name;
	}

	public WatchVarBase(string name, object val)
	{
		Name = name;
		_value = val;
	}

	public override string ToString()
	{
		return _value == null ? "null" : _value.ToString();
	}
}
