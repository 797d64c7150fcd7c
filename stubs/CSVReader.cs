// Stands in for the community CSVReader script (SplitCsvGrid), written from LootTable.cs, which
// reads the result as [row, column].
using System;
using System.Collections.Generic;
using System.Text;

public class CSVReader
{
	/// <summary>
	/// Splits CSV text into a grid indexed [row, column]. Fields are separated by commas; a field in
	/// double quotes may hold commas and line breaks, and "" inside it stands for one quote. Empty
	/// lines give no row. Rows shorter than the widest row are padded with null.
	/// </summary>
	public static string[,] SplitCsvGrid(string csvText)
	{
		List<List<string>> rows = new List<List<string>>();
		List<string> row = new List<string>();
		StringBuilder field = new StringBuilder();
		bool inQuotes = false;
		bool lineHasContent = false;
		int i = 0;
		while (i < csvText.Length) {
			char c = csvText[i];
			if (inQuotes) {
				if (c == '"') {
					if (i + 1 < csvText.Length && csvText[i + 1] == '"') {
						field.Append('"');
						i++;
					} else {
						inQuotes = false;
					}
				} else {
					field.Append(c);
				}
			} else if (c == '"') {
				inQuotes = true;
				lineHasContent = true;
			} else if (c == ',') {
				row.Add(field.ToString());
				field.Length = 0;
				lineHasContent = true;
			} else if (c == '\r' || c == '\n') {
				if (c == '\r' && i + 1 < csvText.Length && csvText[i + 1] == '\n') {
					i++;
				}
				endRow(rows, ref row, field, lineHasContent);
				lineHasContent = false;
			} else {
				field.Append(c);
				lineHasContent = true;
			}
			i++;
		}
		endRow(rows, ref row, field, lineHasContent);

		int width = 0;
		foreach (List<string> r in rows) {
			width = Math.Max(width, r.Count);
		}
		string[,] grid = new string[rows.Count, width];
		for (int y = 0; y < rows.Count; y++) {
			for (int x = 0; x < rows[y].Count; x++) {
				grid[y, x] = rows[y][x];
			}
		}
		return grid;
	}

	static void endRow(List<List<string>> rows, ref List<string> row, StringBuilder field, bool lineHasContent)
	{
		if (lineHasContent) {
			row.Add(field.ToString());
			rows.Add(row);
		}
		row = new List<string>();
		field.Length = 0;
	}
}
