using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using Crestron.SimplSharp;
using Newtonsoft.Json;
using SOLNOTEC.SDK;

namespace SOLNOTEC.Support
{
	public class FillInEntry
	{
		private string _key;
		private string _value;

		public FillInEntry()
		{
		}

		public string key
		{
			get { return _key; }
			set { _key = value; }
		}

		public string value
		{
			get { return _value; }
			set { _value = value; }
		}
	}

	public class FillIns
	{
		private readonly Dictionary<string, string> _fillIns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		// File name: <dll-name><paired>  (e.g., "MyAssembly" + "_Device1")
		public FillIns(Assembly sender, string paired="")
		{
			var path = string.Empty;
			try
			{
				var name = sender.GetName().Name;          // e.g., "MyAssembly"
				var pairSuffix = string.IsNullOrEmpty(paired)
					? string.Empty
					: "_" + paired;                  // e.g., "_Device1"
				path = $"/NVRAM/fillins/{name}{pairSuffix}.json";


				// With no file the dictionary stays empty, so every lookup returns its fallback.
				if (!File.Exists(path)) return;

				// Parse JSON into a list of entries, then convert to a dictionary
				var entries = JsonConvert.DeserializeObject<List<FillInEntry>>(File.ReadAllText(path));
				if (entries == null) return;

				foreach (var entry in entries)
				{
					// Keys are trimmed here and in getParameter, and compared case-insensitively,
					// so " Name " matches "name".
					var key = entry?.key?.Trim();
					if (String.IsNullOrEmpty(key)) continue;

					if (_fillIns.ContainsKey(key))
					{
						ErrorLog.Warn($"FillIns load for \"{path}\": duplicate fill-in \"{key}\"; overwriting previous value.");
					}

					// Allow null values in JSON
					_fillIns[key] = entry.value?.Trim();
				}
			}
			catch (Exception ex)
			{
				// Ensure a safe state on any failure
				_fillIns.Clear();
				ErrorLog.Exception($"FillIns load for \"{path}\" failed.", ex);
			}
		}


		/// <summary>
		/// Get a fill-in value by key.
		/// </summary>
		/// <param name="key">Case-insensitive key</param>
		/// <param name="useInstead">Value to return if key is not found or value is null</param>
		public string getParameter(string key, string useInstead = "")
		{
			// A null key, a missing key or a null stored value gives useInstead. A whitespace-only
			// value was trimmed to "" and is returned as "".
			if (key == null) return useInstead;
			if (_fillIns.TryGetValue(key.Trim(), out var value))
			{
				return value ?? useInstead;
			}
			return useInstead;
		}
	}
}
