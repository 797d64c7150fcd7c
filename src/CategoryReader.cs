/*
 * Loads weighted category definitions from XML into one static table and resolves names through it
 * at random. Awake passes each assigned asset to loadCategoryFile. That method prefers a
 * same-named .xml file under world storage and hands each category element to loadCategory, which
 * gathers its cat children through loadSubCategory. resolveName then swaps a category name for a
 * sub-category name picked by Category.chooseRandom.
 */
using UnityEngine;
using System.IO;
using System.Xml;

using System.Collections.Generic;

// This doubles as the reader and the runtime class
public class Category
{
	public string name;
	public Dictionary<string,SubCategory> subcats = new Dictionary<string,SubCategory>();

	public Category() {
	}

	public string chooseRandom() 
	{
		// sum probablities
		float freqSum = 0;
		foreach(SubCategory sc in subcats.Values) {
			freqSum += sc.freq;
		}

		// choice falls in 0..freqSum, and the first sub-category whose running total reaches it
		// wins, so freqs 1 and 3 pick the first about a quarter of the time.
		float choice = RandomGenerator.Singleton.nextFloatInRange(0,1) * freqSum;
		freqSum = 0;
		string last = null;
		foreach(SubCategory sc in subcats.Values) {
			freqSum += sc.freq;
			last = sc.name;
			if(freqSum >= choice) {
				return sc.name;
			}
		}

		// if all freqs were 0
		return last;
	}
}


public class CategoryReader : MonoBehaviour
{
	public TextAsset[] categoryFiles;
	
	// Category.name -> category
	public static Dictionary<string, Category> categories = new Dictionary<string, Category>();
	

	public void Awake() 
	{
		foreach(TextAsset one in categoryFiles) {
			loadCategoryFile(one);
		}
	}
	
	public static void loadCategoryFile(TextAsset ta)
	{
		XmlDocument D = new XmlDocument();
		
		// for detecting duplicates.  This function gets called twice.
		XMLHelpers.currentFileName = ta.name;
		
		try {
			// A file in world storage replaces the built-in asset text of the same name.
			if (File.Exists (FileOperations.getWorldStoragePathPrefix () + "/" + ta.name + ".xml")) {
				D.Load(FileOperations.getWorldStoragePathPrefix () + "/" + ta.name + ".xml");
			} else {
				D.LoadXml(ta.text);
			}
		} catch (XmlException e) {
			// After a parse error the method reports it, then goes on to the loop below rather
			// than returning.
			PopupDialog.showDeferredBootError("Error parsing category file " + ta.name + " : "+e.Message);
			DebugConsole.LogError("Error parsing category file " + ta.name + " : "+e.Message);
		}
		
		foreach(XmlNode N in D.ChildNodes) {
			if(N.Name == "categories") {
				foreach(XmlNode C in N.ChildNodes) {
					if(C.Name == "category") {
						loadCategory(ta.name,C);
					}
				}
			} 
		}
	}

	public static void loadCategory(string fname,XmlNode N)
	{
		string nme = XMLHelpers.getStringValueOrFail(N,"name");
		
		// Because the table is static, a name already loaded from any file or earlier call keeps
		// its first definition, and the later one is logged and dropped.
		if(categories.ContainsKey(nme)) {
			DebugConsole.LogError("Duplicate category name ["+nme+"] in file ["+fname+"]");
			return;
		}

		Category cg = new Category();
		cg.name = nme;

		foreach(XmlNode sbc in N.ChildNodes) {
			if(sbc.Name == "cat") {
				loadSubCategory(fname, cg, sbc);
			}
		}
		
		// A category with no sub-categories is never stored, so chooseRandom on a stored one
		// always has an entry to return.
		if(cg.subcats.Count == 0) {
			DebugConsole.LogError("No sub-categories for category "+cg.name+" in file ["+fname+"]");
			return;
		}

		
		categories[nme] = cg;
	}
	
	public static void loadSubCategory(string fname, Category cat, XmlNode N)
	{
		string nme = XMLHelpers.getStringValueOrFail(N,"name");

		if(cat.subcats.ContainsKey(nme)) {
			DebugConsole.LogError("Duplicate sub-category name ["+nme+"], in category "+cat.name+", file ["+fname+"]");
			return;
		}
		string subgroup = XMLHelpers.getStringValue(N,"subgroup",string.Empty);
		// A missing freq defaults to 1, giving equal weights.
		float  prob = XMLHelpers.getFloatValue(N,"freq",1f);

		SubCategory c = new SubCategory();
		c.name = nme;
		c.freq = prob;
		c.subgroup = subgroup;

		cat.subcats[c.name] = c;
	}

	// Resolve a name to a categoryname, or just name if it is not a category name
	// Categories can decay to links to other categories, or subgroups
	public static string resolveName(string name)
	{
		// No replace
		if( ! categories.ContainsKey(name) ) {
			return name;
		}

		// replace up to 5 levels deep
		int remaining = 5;
		// The five-pick limit ends loops between categories that name each other, and the result
		// may then still be a category name.
		while(remaining > 0 && categories.ContainsKey(name)) {
			--remaining;
			Category cg = categories[name];
			name = cg.chooseRandom();
		}
		return name;
	}

	public static bool isValidCategoryName(string catName)
	{
		return categories.ContainsKey(catName);
	}
}
