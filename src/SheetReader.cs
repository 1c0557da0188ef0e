using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;

/// <summary>
/// Reads a table of a spreadsheet saved as a Flat OpenDocument file (.fods, XML) in the game's
/// data folder: the first row names the columns, each following row is a SheetRow.
/// </summary>
public static class SheetReader
{
	private const string NS_TABLE = "urn:oasis:names:tc:opendocument:xmlns:table:1.0";
	private const string NS_TEXT = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";

	/// <summary>
	/// An iterator: the file is loaded and a missing table throws only when enumeration starts, not
	/// at the call.
	/// </summary>
	public static IEnumerable<SheetRow> ERead(string fileName, string tableName)
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(Path.Combine(Application.dataPath, fileName));
		XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
		ns.AddNamespace("table", NS_TABLE);
		XmlNode table = doc.SelectSingleNode("//table:table[@table:name='" + tableName + "']", ns);
		if (table == null) {
			throw new Exception("No table '" + tableName + "' in " + fileName);
		}
		List<string> headers = null;
		// The first row becomes the headers even if it is empty.
		foreach (XmlNode rowNode in table.SelectNodes(".//table:table-row", ns)) {
			List<string> cells = ReadCells(rowNode);
			if (headers == null) {
				headers = cells;
				continue;
			}
			// Also skips rows with no cells, since TrueForAll is true on an empty list.
			if (cells.TrueForAll(string.IsNullOrEmpty)) {
				continue;
			}
			Dictionary<string, string> values = new Dictionary<string, string>();
			// Cells past the last header are dropped; missing cells stay absent, so GetString
			// gives the default. Empty header names are ignored and a repeated name keeps its
			// first column.
			for (int i = 0; i < headers.Count && i < cells.Count; i++) {
				if (headers[i].Length > 0 && !values.ContainsKey(headers[i])) {
					values[headers[i]] = cells[i];
				}
			}
			yield return new SheetRow(values);
		}
	}

	private static List<string> ReadCells(XmlNode rowNode)
	{
		List<string> cells = new List<string>();
		foreach (XmlNode cell in rowNode.ChildNodes) {
			// Covered cells under a merged cell still count, so later columns keep their places.
			if (cell.NamespaceURI != NS_TABLE || (cell.LocalName != "table-cell" && cell.LocalName != "covered-table-cell")) {
				continue;
			}
			XmlAttribute repeat = cell.Attributes["number-columns-repeated", NS_TABLE];
			// A repeat of 3 adds the same text three times; an empty run adds at most 64 cells.
			int n = repeat != null ? int.Parse(repeat.Value) : 1;
			string text = CellText(cell);
			// Long runs of repeated empty cells fill the rest of a row; they add nothing.
			for (int i = 0; i < n && (text.Length > 0 || i < 64); i++) {
				cells.Add(text);
			}
		}
		return cells;
	}

	/// <summary>
	/// Paragraphs are joined by newlines; a cell with no paragraph gives an empty string.
	/// </summary>
	private static string CellText(XmlNode cell)
	{
		StringBuilder sb = new StringBuilder();
		bool first = true;
		foreach (XmlNode p in cell.ChildNodes) {
			if (p.NamespaceURI != NS_TEXT || p.LocalName != "p") {
				continue;
			}
			if (!first) {
				sb.Append('\n');
			}
			first = false;
			AppendText(p, sb);
		}
		return sb.ToString();
	}

	private static void AppendText(XmlNode node, StringBuilder sb)
	{
		foreach (XmlNode child in node.ChildNodes) {
			if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.Whitespace || child.NodeType == XmlNodeType.SignificantWhitespace) {
				sb.Append(child.Value);
			} else if (child.NamespaceURI == NS_TEXT && child.LocalName == "s") {
				XmlAttribute c = child.Attributes["c", NS_TEXT];
				// Stands for c spaces, one when c is absent: c="3" adds three.
				sb.Append(' ', c != null ? int.Parse(c.Value) : 1);
			} else if (child.NamespaceURI == NS_TEXT && child.LocalName == "tab") {
				sb.Append('\t');
			} else if (child.NamespaceURI == NS_TEXT && child.LocalName == "line-break") {
				sb.Append('\n');
			} else {
				// Any other element, such as a span, adds only the text inside it.
				AppendText(child, sb);
			}
		}
	}
}

/// <summary>One row of a sheet: its cells by column name.</summary>
public class SheetRow
{
	private readonly Dictionary<string, string> values;

	public SheetRow(Dictionary<string, string> values)
	{
		this.values = values;
	}

	public string GetString(string column, string defaultValue)
	{
		string value;
		return values.TryGetValue(column, out value) ? value : defaultValue;
	}
}
