using UnityEngine;
using System.Xml;
using System.IO;

public class TDLSecurity
{
	public TDLSecurity ()
	{
	}



	public static readonly string targetURL = "http://www.gamestudio.example/forums/tdlacct/tdlLogin.php?";

	public static string failReason = "Unknown";

	public static string getUserFileDirectory()
	{
		// User files live in a TDLSec folder beside the world storage directory.
		return FileOperations.getWorldStoragePathPrefix ()+"/../TDLSec";
	}
	public static string getUserFileName(ulong steamUid)
	{
		string d = getUserFileDirectory();
		// The directory is created on every call, so callers can write the returned path right
		// away.
		System.IO.Directory.CreateDirectory(d);
		// One file per Steam id. For example, 12345 gives TDLSec/12345.uf.
		string fname = d+"/"+steamUid.ToString()+".uf";
		return fname;
	}
	public static string getLocalUserFileName()
	{
		return getUserFileName(LocalPlayerManager.p.steamUid);
	}


	//this checks to make sure manual name setting conforms to our criteria for gamer tags.
	public static bool isValidGamerTag(string g)
	{
		//constraints:

		//single word
		//all alphabetical chars
		//length up to 16 chars.
		if (g == null || g.Length == 0 || g.Length > 16) {
			return false;
		}
		bool hadSpace = false;
		foreach (char c in g)
		{
			if(!char.IsLetter(c))
			{
				return false;
			}
			if(c == ' ' && hadSpace)
			{
				return false;
			}
			if(c == ' ')
			{
				hadSpace = true;
			}
		}
		return true;
	}


	//master gamertag login gate. Not used for auto-purchase, however.
	public static bool securityCheck(string userName, string password)
	{
		return true;
	}



	public static string getGamerTag(string fname)
	{
		XmlDocument xd = new XmlDocument();
		// With no resolver, loading never fetches external DTDs or entities.
		xd.XmlResolver = null;
		XMLHelpers.currentFileName = fname;
		xd.Load(fname);

		// Only top-level player elements are read. A missing or invalid tag yields "NoName", the
		// same default as LocalPlayerManager.gamerTag.
		foreach (XmlNode n in xd.ChildNodes)
		{
			if(n.Name == "player")
			{
				XmlNode a = n.Attributes.GetNamedItem ("gamertag");
				if(a != null)
				{
					if(!isValidGamerTag(a.Value))
					{
						return "NoName";
					}
					return a.Value;
				}
			}
		}

		return "NoName";
	}

	//this will save on the local steam directory a per-player unique file.
	public static void saveGamerInfo()
	{
		// Steam id 0 means no id is known, so nothing is saved.
		if(LocalPlayerManager.p.steamUid > 0)
		{
			XmlDocument xd = new XmlDocument();
			XMLHelpers.currentFileName = "Write to "+getLocalUserFileName();
			xd.PrependChild (xd.CreateXmlDeclaration ("1.0", "utf-8", string.Empty));
			var xmle = xd.CreateElement("player");
			xmle.SetAttribute("steamId", LocalPlayerManager.p.steamUid.ToString());
			xmle.SetAttribute("gamertag", LocalPlayerManager.p.gamerTag);
			xd.AppendChild(xmle);

			xd.Save(getLocalUserFileName());
		}
	}
}
