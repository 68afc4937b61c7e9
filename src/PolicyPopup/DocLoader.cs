using UnityEngine;
using System.Collections;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace PolicyPopup {
	/// <summary>
	/// Loads the policy document over HTTP, falling back to PolicyTextCache when loading fails.
	/// </summary>
	public class DocLoader : MonoBehaviour {

		private static readonly HttpClient client = new HttpClient();
		private static readonly Regex linkRegex = new Regex(@"https?://[^\s<>""]*[^\s<>""'.,;:!?)\]]");

		// null while loading, true loaded, false failed
		public bool? Result { get; private set; }
		public string LoadedHeader { get; private set; }
		public string LoadedText { get; private set; }

		// a load superseded by a newer Init drops its result
		private int loadCounter = 0;

		public void Init(string url, Color hypertextColor, HypertextContainer hrefs) {
			Result = null;
			StartCoroutine(Load(++loadCounter, url, hypertextColor, hrefs));
		}

		private IEnumerator Load(int load, string url, Color hypertextColor, HypertextContainer hrefs) {
			Task<string> task = Fetch(url);
			while (!task.IsCompleted)
				yield return null;
			if (load != loadCounter)
				yield break;
			
			string raw = task.Status == TaskStatus.RanToCompletion ? task.Result : null;
			PolicyTextCache cache = PolicyTextCache.Instance;
			if (!string.IsNullOrWhiteSpace(raw)) {
				if (cache != null)
					cache.Write(raw);
			} else {
				Debug.Log("Policy loading failed: " + (task.Exception != null ? task.Exception.GetBaseException().Message : "no text") + ".");
				raw = (cache != null && cache.HasData) ? cache.Read() : null;
			}
			Result = Parse(raw, hypertextColor, hrefs);
		}

		private static async Task<string> Fetch(string url) {
			using (HttpResponseMessage response = await client.GetAsync(url)) {
				if (!response.IsSuccessStatusCode)
					return null;
				return await response.Content.ReadAsStringAsync();
			}
		}

		/// <summary>
		/// The first non-empty line is the header, the rest (without leading/trailing blank lines)
		/// the text, with its links colored and collected into hrefs.
		/// </summary>
		private bool Parse(string raw, Color hypertextColor, HypertextContainer hrefs) {
			LoadedHeader = null;
			LoadedText = null;
			if (hrefs != null)
				hrefs.Clear();
			if (raw == null)
				return false;
			
			string[] lines = raw.Replace("\r\n", "\n").Split('\n');
			int first = 0;
			while (first < lines.Length && lines[first].Trim().Length == 0)
				first++;
			if (first == lines.Length)
				return false;
			int end = lines.Length;
			while (end > first + 1 && lines[end - 1].Trim().Length == 0)
				end--;
			int start = first + 1;
			while (start < end && lines[start].Trim().Length == 0)
				start++;
			
			string color = hypertextColor.ToInt().ToString("X6");
			LoadedHeader = lines[first].Trim();
			LoadedText = linkRegex.Replace(string.Join("\n", lines, start, end - start), m => {
				if (hrefs != null)
					hrefs.Add(m.Value);
				return "<color=#" + color + ">" + m.Value + "</color>";
			});
			// a header without text counts as failed, so the view offers a retry
			return LoadedText.Length > 0;
		}
	}
}
