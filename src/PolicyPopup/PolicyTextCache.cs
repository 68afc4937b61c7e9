/*
 * A ScriptableObject asset, loaded from Resources under "PolicyTextCache" on first access, that
 * holds raw policy text and the UTC time of its last Write. HasData needs both strings non-empty.
 * If the asset is missing, Instance stays null and the load is tried again on the next access.
 */
using UnityEngine;

namespace PolicyPopup {

	public class PolicyTextCache : ScriptableObject {
		
		private static PolicyTextCache m_instance;
		public static PolicyTextCache Instance {
			get {
				if (m_instance == null)
					m_instance = Resources.Load<PolicyTextCache>("PolicyTextCache");
				return m_instance;
			}
		}
		
		public string lastUpdateTime;
		[HideInInspector] public string textData;

		public bool HasData { get { return !string.IsNullOrEmpty(lastUpdateTime) && !string.IsNullOrEmpty(textData); } }
		
		public string Read() {
			Debug.Log("Reading Cached Policy Text (UTC time: " + lastUpdateTime + ").");
			return textData;
		}
		
		public void Write(string policyRawText) {
			textData = policyRawText;
			lastUpdateTime = System.DateTime.UtcNow.ToString("o");
		}
	}
}
