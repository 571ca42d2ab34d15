/*
 * Keeps a fixed table of language names to translation file names, reads and writes the chosen
 * language name in the current user's registry, and parses a language file into a Guid-to-text
 * dictionary. Translator's static constructor calls GetCurrentLanguage and then LoadLanguage. In
 * the designer the table holds only English, and every call returns a default without touching the
 * registry or the disk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Utilities;
using Microsoft.Win32;

namespace Localization
{
	public static class LanguageFilesUtils
	{
		#region Private variables
		const string RegistryLocation = @"HKEY_CURRENT_USER\SOFTWARE\SteelSeries\SteelSeries Engine";
		const string CurrentLanguageReg = @"Language";
		public const string DefaultLanguageReg = @"English";
		const string SteelSeriesSubfolderInAppData = @"SteelSeries\SteelSeries Engine";
		const string LocalizationFolder = @"Localization";
		const string LocalizationFileExtension = @"*.txt";

		/// <summary>
		/// Keys are the display names returned by EnumerateLanguages and stored in the registry;
		/// values are file names inside the Localization folder of the data directory.
		/// </summary>
		static readonly Dictionary<string, string> Localizations = new Dictionary<string, string>();
		static readonly bool IsInDesign;
		#endregion

		#region Constructor
		static LanguageFilesUtils()
		{
			// build localization list
			// english must be first
			IsInDesign = DesignerProperties.GetIsInDesignMode(new DependencyObject());
			Localizations.Add(DefaultLanguageReg, "english.txt");
			// Stopping here leaves English as the only entry, so EnumerateLanguages lists just
			// that one in the designer.
			if (IsInDesign)
			{
				return;
			}
			Localizations.Add("German", "german.txt");
			Localizations.Add("Spanish", "spanish.txt");
			Localizations.Add("Italian", "italian.txt");
			Localizations.Add("Russian", "russian.txt");
			Localizations.Add("Korean", "korean.txt");
			Localizations.Add("Simplified Chinese", "Simplified Chinese.txt");
			Localizations.Add("French", "french.txt");
			Localizations.Add("Japanese", "Japanese.txt");
			Localizations.Add("Traditional Chinese", "Traditional Chinese.txt");
			Localizations.Add("Portuguese Brazilian", "Portuguese Brazilian.txt");
			Localizations.Add("Portuguese European", "Portuguese European.txt");
		}
		#endregion

		#region Public functions
		public static bool IsInDesignMode
		{
			get
			{
				return IsInDesign;
			}
		}

		public static string GetCurrentLanguage()
		{
			if (IsInDesign)
			{
				return DefaultLanguageReg;
			}
			// The third argument is returned when the value name is missing. A missing key yields
			// null, which fails the string test below. A stored name not in the table, such as
			// "Dutch", also falls back to English.
			object res = Registry.GetValue(RegistryLocation, CurrentLanguageReg, DefaultLanguageReg);
			if (res is string)
			{
				var language = res as string;
				if (Localizations.ContainsKey(language))
				{
					return language;
				}
			}
			return DefaultLanguageReg;
		}

		public static bool SetCurrentLanguage(string language)
		{
			if (IsInDesign)
			{
				return false;
			}
			try
			{
				// Any string is written, even one not in the table; GetCurrentLanguage later maps
				// such a value back to English. Failures are logged and reported as false.
				Registry.SetValue(RegistryLocation, CurrentLanguageReg, language);
				return true;
			}
			catch (Exception err)
			{
				LogWriter.LogSystem(err.ToString());
				return false;
			}
		}

		public static IEnumerable<string> EnumerateLanguages()
		{
			// Returns a copy, so callers cannot change the table.
			return new List<string>(Localizations.Keys);
		}

		/// <summary>
		/// item must be a key of the table; any other name makes the indexer throw
		/// KeyNotFoundException. Example: "German" resolves to
		/// &lt;CommonApplicationData&gt;\&lt;subfolder&gt;\Localization\german.txt.
		/// </summary>
		public static Dictionary<Guid, string> LoadLanguage(string item)
		{
			if (IsInDesign)
			{
				return new Dictionary<Guid, string>();
			}
			string dataFolder = GetDataFolder();
			string searchPath = Path.Combine(dataFolder, LocalizationFileExtension);
			string fileName = Localizations[item];
			string localizationFolder = Path.Combine(dataFolder, LocalizationFolder);
			localizationFolder = Path.Combine(localizationFolder, fileName);
			return LoadTranslationsFromFile(localizationFolder);
		}

		/// <summary>
		/// Each non-blank line must be "guid&lt;TAB&gt;text". A malformed line discards everything
		/// read so far and returns an empty dictionary after a message box. A repeated Guid
		/// overwrites the earlier text. A missing file or an unparsable Guid is handled by the
		/// catch below.
		/// </summary>
		public static Dictionary<Guid, string> LoadTranslationsFromFile(string fileName)
		{
			var translations = new Dictionary<Guid, string>();

			try
			{
				// FileShare.ReadWrite lets the file open even while another process holds it open
				// for writing.
				using (var reader = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				{
					int lineno = 1;
					while (!reader.EndOfStream)
					{
						string line = reader.ReadLine();
						if (line == "")
						{
							continue;
						}
						// A text that contains a tab splits into more than two parts and is
						// rejected.
						string[] splited = line.Split("\t".ToCharArray());
						if (splited.Length != 2)
						{
							MessageBox.Show("Error in translation file line nr " + lineno);
							return new Dictionary<Guid, string>();
						}
						string guidString = splited[0];
						string translateString = splited[1];
						var id = new Guid(guidString);
						translations[id] = translateString;
						lineno++;
					}
				}
			}
			catch (Exception exp)
			{
				LogWriter.LogSystem(exp.ToString());
				MessageBox.Show("Error loading translation file.\n" + fileName);
				return new Dictionary<Guid, string>();
			}
			return translations;
		}

		private static string GetDataFolder()
		{
			// CommonApplicationData is machine-wide, whereas the selected language lives under the
			// current user's registry hive.
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SteelSeriesSubfolderInAppData);
		}
		#endregion
	}
}
