using UnityEngine;
using System.Collections.Generic;

namespace PolicyPopup {
	/// <summary>
	/// The links found in the policy text, in order of appearance. DocLoader clears and fills it.
	/// </summary>
	public class HypertextContainer : MonoBehaviour {
		
		public List<string> hrefs = new List<string>();

		public void Clear() {
			hrefs.Clear();
		}

		public void Add(string href) {
			hrefs.Add(href);
		}
	}
}
