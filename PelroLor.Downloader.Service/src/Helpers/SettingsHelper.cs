/*
 * Writes a settings object into appsettings.json in the application's base directory by editing
 * the file as text. The object is serialized to indented JSON and indented one more level. It is
 * then swapped in for the section named after its type, or appended as a new section when none
 * exists.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace PelroLor.Downloader.Service.Helpers
{
	public class SettingsHelper
	{
		public const string SETTINGS_FILE = "appsettings.json";

		public static void SaveToFile<SettingsType>(SettingsType settings)
		{
			string settingsFile = Path.Combine(AppContext.BaseDirectory, SETTINGS_FILE);

			string json = JsonConvert.SerializeObject(settings, Formatting.Indented);
			json = IndentText(json);

			string jsonSettingsName = typeof(SettingsType).Name;
			string currentJson = File.ReadAllText(settingsFile);

			// The group captures the object after the quoted type name, from its opening brace
			// lazily to the nearest closing brace.
			var match = Regex.Match(currentJson, "\""+ jsonSettingsName + "\"\\s*:\\s*({.*?})", RegexOptions.Singleline);
			if (match.Success)
			{
				// Replaces only the matched text under this section name.
				currentJson = currentJson.Remove(match.Groups[1].Index, match.Groups[1].Length).Insert(match.Groups[1].Index, json);
			}
			else
			{
				var i = currentJson.LastIndexOf("}");
				if (i > 0)
				{
					currentJson = currentJson.Substring(0, i) + ",\r\n\"" + jsonSettingsName + "\": " + json + "\r\n" + currentJson.Substring(i);
				}
				else
				{
					throw new Exception("Unrecognized settings data, please check " + settingsFile);
				}
			}
			File.WriteAllText(settingsFile, currentJson);
		}

		public static string GetVersionString()
		{
			var v = Assembly.GetExecutingAssembly().GetName().Version;
			return $"{v.Major}.{v.Minor}.{v.Build}";
		}
		private static string IndentText(string text)
		{
			return text.Replace("\n", "\n  ");
		}
	}
}
