using System;

/// <summary>
/// Thrown by the data-file readers on a missing, empty or wrong field.
/// </summary>
public class TDLFileDataException : Exception
{
	public TDLFileDataException(string message) : base(message)
	{
	}
}
