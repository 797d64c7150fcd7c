using System;
using System.IO;
using UnityEngine;

public static class FileOperations
{
	/// <summary>
	/// The folder holding one sub-folder per world and the &lt;asset&gt;.xml/.txt overrides of the
	/// data files. Callers join names with "/", so it ends without a separator. Its parent (the
	/// persistent data folder) holds lastUser.txt and TDLSec.
	/// </summary>
	public static string getWorldStoragePathPrefix()
	{
		return Path.Combine(Application.persistentDataPath, "Worlds");
	}
}
