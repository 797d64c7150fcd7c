using System;
using System.Globalization;
using System.Xml;

/// <summary>
/// Attribute readers for the data files. The loaders set currentFileName before parsing so that
/// a missing required attribute is reported with the file it is missing from.
/// </summary>
public static class XMLHelpers
{
	public static string currentFileName = string.Empty;

	static string getAttribute(XmlNode n, string attr)
	{
		if (n.Attributes == null) {
			return null;
		}
		XmlNode a = n.Attributes.GetNamedItem(attr);
		return a == null ? null : a.Value;
	}

	static string getAttributeOrFail(XmlNode n, string attr)
	{
		string s = getAttribute(n, attr);
		if (s == null) {
			throw new TDLFileDataException("Missing attribute '" + attr + "' on <" + n.Name + "> in " + currentFileName);
		}
		return s;
	}

	public static string getStringValue(XmlNode n, string attr, string defaultValue)
	{
		string s = getAttribute(n, attr);
		return s == null ? defaultValue : s;
	}

	public static string getStringValueOrFail(XmlNode n, string attr)
	{
		return getAttributeOrFail(n, attr);
	}

	public static float getFloatValue(XmlNode n, string attr, float defaultValue)
	{
		string s = getAttribute(n, attr);
		return s == null ? defaultValue : float.Parse(s, CultureInfo.InvariantCulture);
	}

	public static int getIntValue(XmlNode n, string attr, int defaultValue)
	{
		string s = getAttribute(n, attr);
		return s == null ? defaultValue : int.Parse(s, CultureInfo.InvariantCulture);
	}

	public static int getIntValueOrFail(XmlNode n, string attr)
	{
		return int.Parse(getAttributeOrFail(n, attr), CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// "true" or "false" (any case); the default when the attribute is missing.
	/// </summary>
	public static bool getBoolFlag(XmlNode n, string attr, bool defaultValue)
	{
		string s = getAttribute(n, attr);
		return s == null ? defaultValue : bool.Parse(s.Trim());
	}

	/// <summary>
	/// True when the attribute is present and "true".
	/// </summary>
	public static bool hasTrueFlag(XmlNode n, string attr)
	{
		string s = getAttribute(n, attr);
		return s != null && string.Equals(s.Trim(), "true", StringComparison.OrdinalIgnoreCase);
	}
}
