/*
 * Gives one shared DLocalizationManager: the first access reuses one found in the scene, or else
 * builds a new GameObject with the component, sets resource to "Localization" and runtime language
 * definition on, then calls Init.
 */
using UnityEngine;

namespace DTools {
	public class DLocalizationManager : DTextSource {
		
		#region static property

		private static DLocalizationManager instance;
		public static DLocalizationManager Instance {
			get {
				// find if exists in scene
				if (instance == null)
					instance = FindObjectOfType<DLocalizationManager>();
				
				// create new if not found
				if (instance == null) {
					GameObject go = new GameObject("Auto_DLocalizationManager");
					instance = go.AddComponent<DLocalizationManager>();
					instance.resource = "Localization";
					instance.runtimeLanguageDefinition = true;
					instance.Init();
				}
				return instance;
			}
		}
		#endregion
	}
}
