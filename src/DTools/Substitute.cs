using System;
using System.Collections.Generic;

namespace DTools.DLocalizeMe {
	public static class Substitute {
		
		private static readonly Dictionary<string, Func<string>> specials = new Dictionary<string, Func<string>>();
		
		/// <summary>
		/// Registering a code again replaces its value.
		/// </summary>
		public static void RegisterSpecial(string code, Func<string> value) {
			specials[code] = value;
		}
		
		/// <summary>
		/// Values are read at the moment of the call, only for codes the text holds.
		/// </summary>
		internal static string Apply(string text) {
			foreach (var special in specials) {
				if (text.Contains(special.Key))
					text = text.Replace(special.Key, special.Value());
			}
			return text;
		}
	}
}
