/*
 * Loads death messages from XML into a table keyed by damage type and hands out a random message
 * for a given death. Awake registers the Singelton and loads the file at once, so
 * getDeathReasonString works only after Awake has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class DeathReason
{
	public eDamageType reason;
	public List<string> text = new List<string>();
	
	public DeathReason(XmlNode N)
	{
		string r = XMLHelpers.getStringValueOrFail(N, "cause");
		
		reason = eDamageType.eDamageType_EmptyHand;
		// A cause string that is unknown or not listed falls back to eDamageType_EmptyHand.
		if (r == "empty_hand") reason = eDamageType.eDamageType_EmptyHand;
		else if (r == "bite") reason = eDamageType.eDamageType_Bite;
		else if (r == "sharp") reason = eDamageType.eDamageType_Sharp;
		else if (r == "blunt") reason = eDamageType.eDamageType_Blunt;
		else if (r == "projectile") reason = eDamageType.eDamageType_Projectile;
		else if (r == "fall") reason = eDamageType.eDamageType_Fall;
		else if (r == "infection") reason = eDamageType.eDamageType_Infection;
		else if (r == "starved") reason = eDamageType.eDamageType_Starved;

		// Each "text" child adds one candidate message, and other children are ignored.
		foreach (XmlNode n in N.ChildNodes)
		{
			if (n.Name == "text")
			{
				text.Add(n.InnerText);
			}
		}
	}
	
	public string chooseRandomText()
	{
		// An entry with no text children returns a placeholder message instead of indexing an
		// empty list.
		if (text.Count == 0)
		{
			return "No Text in death_reasons.xml file?";
		}
		
		int i = RandomGenerator.Singleton.nextInRange(0, text.Count);
		return text[i];
		
	}
}

public class DeathReasonsLoader : MonoBehaviour
{
	public static DeathReasonsLoader Singelton;
	public TextAsset DeathReasonsFile;
	[NonSerialized]
	public Dictionary<eDamageType, DeathReason> deathDictionary = new Dictionary<eDamageType, DeathReason>();
	
	[NonSerialized]
	public string defaultReason = "You Died";
	
	public static string getDeathReasonString(eDamageType d)
	{
		// A damage type with no entry gets defaultReason, which the file's "default" value can
		// replace.
		if (DeathReasonsLoader.Singelton.deathDictionary.ContainsKey(d))
		{
			return DeathReasonsLoader.Singelton.deathDictionary[d].chooseRandomText();
		}
		else
		{
			return DeathReasonsLoader.Singelton.defaultReason;
		}
	}
	
	void Awake()
	{
		DeathReasonsLoader.Singelton = this;
		
		loadFile();
	}

	private void loadFile()
	{
		// Load file from the built-in text asset
		// If a copy exists in the Worlds XML folder, use that instead
		XmlDocument xmlDoc = new XmlDocument();
		// With no resolver set, external resources referenced from the XML are not fetched.
		xmlDoc.XmlResolver = null;
		XMLHelpers.currentFileName = DeathReasonsFile.name;
		try
		{
			// A file named after the asset plus ".xml" in world storage takes precedence over the
			// built-in asset text.
			if (!File.Exists(FileOperations.getWorldStoragePathPrefix() + "/" + DeathReasonsFile.name + ".xml"))
			{
				xmlDoc.LoadXml(DeathReasonsFile.text);
			}
			else
			{
				xmlDoc.Load(FileOperations.getWorldStoragePathPrefix() + "/" + DeathReasonsFile.name + ".xml");
			}
		}
		catch (XmlException ex)
		{
			// Parse errors are shown as a boot error and logged instead of thrown, so Awake still
			// completes.
			string e = "Error parsing death reasons file " + DeathReasonsFile.name + " : " + ex.Message;
			PopupDialog.showDeferredBootError(e);
			DebugConsole.LogError(e);
		}

		foreach (XmlNode n in xmlDoc.ChildNodes)
		{
			if (n.Name == "deathreasons")
			{
				defaultReason = XMLHelpers.getStringValue(n, "default", defaultReason);

				foreach (XmlNode node in n.ChildNodes)
				{
					if (node.Name == "deathreason")
					{
						DeathReason d = new DeathReason(node);
						
						// Assigning through the indexer means a later entry with the same cause
						// replaces an earlier one instead of throwing.
						deathDictionary[d.reason] = d;
					}
				}
			}
		}
	}
}
