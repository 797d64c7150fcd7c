/*
 * Maps words to ushort ids both ways, handing out ids from nextId upward. Because the first id is
 * 1, a 0 from findWordSafe means the word is missing.
 */
using UnityEngine;
using System.Collections.Generic;

public class Vocabulary {
	public static ushort nextId = 1;
	public static Dictionary<ushort,string> voc = new Dictionary<ushort, string>();
	public static Dictionary<string,ushort> vocInv = new Dictionary<string, ushort>();

	public static void Clear () {
		// nextId is not reset, so words added after Clear get higher ids.
		voc.Clear();
		vocInv.Clear();
	}

	public static ushort findWord(string word) {
		if(!vocInv.ContainsKey(word)) {
			DebugConsole.LogError("No such vocabulary word: "+word+" substituting prop_unknown instead.");
			// prop_unknown must already be registered, or this lookup throws.
			return vocInv["prop_unknown"];
		}
		return vocInv[word];
	}

	public static ushort findOrAddWord(string word) {
		if(!vocInv.ContainsKey(word)) {
			ushort n = nextId++;
			voc[n] = word;
			vocInv[word] = n;
		}
		return vocInv[word];
	}

	public static ushort findWordSafe(string s) {
		if(vocInv.ContainsKey(s))
			return vocInv[s];
		return 0;
	}
	
	public static bool hasWord(string s) {
		return findWordSafe(s) != 0;
	}

	public static string findId(ushort id) {
		if(voc.ContainsKey(id))
			return voc[id];
		return null;
	}
}
