/*
 * WordWrap finds where a GUIStyle would wrap text inside a rectangle and rebuilds the text with
 * explicit line breaks at those points. It asks for the cursor position of each character and
 * records the indices where the line's y increases. RtlBlock holds a text value with left and
 * right symbol strings and a start index, and offers character-by-character string reversal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class RtlHelper
{
	public static string WordWrap(string aText, Rect aRect, GUIStyle aStyle)
	{
		try
		{
			// Wrapping is switched on only for measuring. It is set to false afterwards whatever
			// it was before, and stays true if an exception escapes the loop.
			aStyle.wordWrap = true;

			List<int> lLineStart = new List<int>();

			var lContent = new GUIContent(aText);

			var lLinePos = aStyle.GetCursorPixelPosition(aRect, lContent, 0).y;

			// One GetCursorPixelPosition call per character. GUI y grows downward, so a larger y
			// means a new line. Example: "ab cd" wrapping before "cd" gives lLineStart=[3] and
			// lines "ab " and "cd".
			for (int i = 1; i < aText.Length; i++)
			{
				var lCurLinePos = aStyle.GetCursorPixelPosition(aRect, lContent, i).y;
				if (lCurLinePos > lLinePos)
				{
					lLinePos = lCurLinePos;
					lLineStart.Add(i);
				}
			}
			aStyle.wordWrap = false;

			// Unwrapped text comes back unchanged. Wrapped text has its own \n removed from each
			// piece and ends with a newline after the last line.
			if (lLineStart.Count == 0)
			{
				return aText;
			}

			string[] lLines = new string[lLineStart.Count + 1];

			// first line
			lLines[0] = aText.Substring(0, lLineStart[0]).Replace("\n", string.Empty);

			// other lines
			for (int i = 0; i < lLineStart.Count; i++)
			{
				if (i < lLineStart.Count - 1)
				{
					lLines[i + 1] = aText.Substring(lLineStart[i], lLineStart[i + 1] - lLineStart[i]).Replace("\n", string.Empty);
				}
				else
				{
					lLines[i + 1] = aText.Substring(lLineStart[i]).Replace("\n", string.Empty);
				}
			}

			var lResultStringBuilder = new System.Text.StringBuilder();

			for (int i = 0; i < lLines.Length; i++)
			{
				lResultStringBuilder.AppendLine(lLines[i]);
			}

			return lResultStringBuilder.ToString();
		}
		catch (Exception e)
		{
			zalleZo.Error("RtlHelper", "WordWrap -> Exception: " + e.ToString());

			return aText;
		}
	}
}

public class RtlBlock
{
	public string Value;
	public string SpecSymolsLeftValue = string.Empty;
	public string SpecSymolsRightValue = string.Empty;
	public int StartIndex = -1;

	public static string ReverseString(string val)
	{
		// Null and empty input are returned as they are.
		if (string.IsNullOrEmpty(val))
		{
			return val;
		}

		var res = string.Empty;
		for (int i = val.Length - 1; i >= 0; i--)
		{
			res += val[i];
		}
		return res;
	}
}
