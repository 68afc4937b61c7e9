using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DTools.DLocalizeMe;

namespace DTools {
	/// <summary>
	/// Localized texts from a Resources text table: a header line "key, language names..." and one
	/// line per key, tab-separated. Language names are SystemLanguage names.
	/// </summary>
	public class DTextSource : MonoBehaviour {
		
		public string resource;
		public bool runtimeLanguageDefinition;
		public string language;
		
		private List<string> languages;
		private Dictionary<string, string[]> texts;
		
		public void Init() {
			string[] lines = Resources.Load<TextAsset>(resource).text.Replace("\r", "").Split('\n');
			languages = lines[0].Split('\t').Skip(1).ToList();
			texts = new Dictionary<string, string[]>();
			foreach (var line in lines.Skip(1).Where(l => l.Length > 0)) {
				string[] cells = line.Split('\t');
				texts[cells[0]] = cells.Skip(1).ToArray();
			}
			
			if (runtimeLanguageDefinition) {
				string systemLanguage = Application.systemLanguage.ToString();
				language = languages.Contains(systemLanguage) ? systemLanguage : languages[0];
			}
		}
		
		/// <summary>
		/// An empty or unknown language reads the first one; a missing key gives the key itself.
		/// </summary>
		public string GetLocalText(string key) {
			if (texts == null)
				Init();
			
			string[] cells;
			string text = texts.TryGetValue(key, out cells) ? cells[Mathf.Max(languages.IndexOf(language), 0)] : key;
			return Substitute.Apply(text);
		}
	}
}
