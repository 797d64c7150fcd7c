using System;

public static class TDLStringHelpers
{
	/// <summary>
	/// Matches s against a pattern where '*' stands for any run of characters (also none) and '?'
	/// for one character; the whole of s must match.
	/// </summary>
	public static bool WildcardMatch(string s, string pattern, bool caseSensitive)
	{
		if (!caseSensitive) {
			s = s.ToLowerInvariant();
			pattern = pattern.ToLowerInvariant();
		}
		int si = 0, pi = 0;
		int starPi = -1, starSi = 0;
		while (si < s.Length) {
			if (pi < pattern.Length && (pattern[pi] == '?' || pattern[pi] == s[si])) {
				si++;
				pi++;
			} else if (pi < pattern.Length && pattern[pi] == '*') {
				starPi = pi++;
				starSi = si;
			} else if (starPi >= 0) {
				// let the last star swallow one more character
				pi = starPi + 1;
				si = ++starSi;
			} else {
				return false;
			}
		}
		while (pi < pattern.Length && pattern[pi] == '*') {
			pi++;
		}
		return pi == pattern.Length;
	}
}
