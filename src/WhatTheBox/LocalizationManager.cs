using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace WhatTheBox
{
	/// <summary>
	/// Replaces each {key} in a text with its translation from the "Localization" text asset (lines
	/// of key=text); a key it doesn't know stays as it is.
	/// </summary>
	public static class LocalizationManager
	{
		private static Dictionary<string, string> table;

		public static string DoTranslate(string text)
		{
			if (table == null)
			{
				table = new Dictionary<string, string>();
				TextAsset asset = Resources.Load<TextAsset>("Localization");
				if (asset != null)
				{
					foreach (string line in asset.text.Split('\n'))
					{
						int separator = line.IndexOf('=');
						if (separator > 0)
							table[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).TrimEnd('\r').Replace("\\n", "\n");
					}
				}
			}
			return Regex.Replace(text, @"\{(\w+)\}", m => table.ContainsKey(m.Groups[1].Value) ? table[m.Groups[1].Value] : m.Value);
		}
	}
}
