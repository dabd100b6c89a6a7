using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace WhatTheBox
{
	/// <summary>
	/// The game's saved settings, kept in their own file in the persistent data folder, apart from
	/// PlayerPrefs. Set changes the values in memory; Save writes them.
	/// </summary>
	public static class SaveManager
	{
		public const string fileName = "settings.sav";

		private static Dictionary<string, string> values;

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, fileName); } }

		private static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					// Read once, on first access; changes made to the file afterwards are never
					// reread.
					values = new Dictionary<string, string>();
					if (File.Exists(FilePath))
					{
						foreach (string line in File.ReadAllLines(FilePath))
						{
							int separator = line.IndexOf('=');
							// Keys and values are URL-escaped, so an '=' or line break inside them
							// can't break the format; the first '=' splits.
							if (separator > 0)
								values[Uri.UnescapeDataString(line.Substring(0, separator))] = Uri.UnescapeDataString(line.Substring(separator + 1));
						}
					}
				}
				return values;
			}
		}

		public static int GetInt(string key, int defaultValue)
		{
			string value;
			int result;
			// A missing or unparsable value gives the default.
			return Values.TryGetValue(key, out value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			string value;
			float result;
			// Invariant culture keeps 1.5 written and read the same whatever the system locale.
			return Values.TryGetValue(key, out value) && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return Values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); }

		/// <summary>
		/// R format writes a float that reads back exactly.
		/// </summary>
		public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", CultureInfo.InvariantCulture); }

		/// <summary>
		/// The value must not be null: Save escapes it, and EscapeDataString throws on null.
		/// </summary>
		public static void SetString(string key, string value) { Values[key] = value; }

		public static void Save()
		{
			File.WriteAllLines(FilePath, Values.Select(v => Uri.EscapeDataString(v.Key) + "=" + Uri.EscapeDataString(v.Value)));
		}

		public static void DeleteAll()
		{
			Values.Clear();
			// File.Delete does nothing when the file is missing.
			File.Delete(FilePath);
		}
	}
}
