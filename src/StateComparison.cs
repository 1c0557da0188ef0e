/*
 * Collects mismatch messages, each prefixed with the path of headers open when it was added, and
 * logs them as one warning. AddHeader and RemoveHeader work as a stack, so each RemoveHeader needs
 * an earlier AddHeader.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class StateComparison
{
	public StateComparison()
	{
		this.errors = new List<string>(20);
		this.headers = new List<string>(5);
	}

	public void AddHeader(string str)
	{
		this.headers.Add(str);
	}

	public void RemoveHeader()
	{
		// A RemoveHeader without a matching AddHeader throws, because the index would be -1.
		this.headers.RemoveAt(this.headers.Count - 1);
	}

	public void AddError(string v1, string v2, string var)
	{
		StringBuilder stringBuilder = new StringBuilder(35);
		stringBuilder.Append("Mismatch ");
		if (this.headers.Count > 0)
		{
			for (int i = 0; i < this.headers.Count; i++)
			{
				// With headers "world" and "unit" and var "hp", the message is "Mismatch
				// world/unit/hp: 3 != 4".
				stringBuilder.Append(this.headers[i]);
				stringBuilder.Append("/");
			}
		}
		stringBuilder.Append(var);
		stringBuilder.Append(": ");
		stringBuilder.Append(v1);
		stringBuilder.Append(" != ");
		stringBuilder.Append(v2);
		this.errors.Add(stringBuilder.ToString());
	}

	public void ShowResult(string str)
	{
		if (this.errors.Count == 0)
		{
			return;
		}
		int maxErrors = 100;
		if (this.errors.Count > maxErrors)
		{
			// Of 150 errors, the first 100 are kept and a marker is added, so the header reports
			// 101 conflicts.
			this.errors.RemoveRange(maxErrors, this.errors.Count - maxErrors);
			this.errors.Add("(more errors omitted)");
		}
		for (int i = 0; i < this.errors.Count; i++)
		{
			// The list is rewritten in place, so a second ShowResult call adds another prefix and
			// another header line.
			this.errors[i] = " - " + this.errors[i];
		}
		if (this.errors.Count == 1)
		{
			this.errors.Insert(0, str + ": 1 conflict");
		}
		else
		{
			this.errors.Insert(0, str + ": " + this.errors.Count + " conflicts");
		}
		string message = string.Join("\n", this.errors.ToArray());
		Debug.LogWarning(message);
	}

	private List<string> errors;

	private List<string> headers;
}
