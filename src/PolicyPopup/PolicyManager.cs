/*
 * Gates the game behind a privacy-policy popup. Awake moves to the next scene in build order when
 * acceptance is already stored in PlayerPrefs. Otherwise the Start coroutine sets up the view for
 * the selected account and picks a URL by language. It then keeps asking docLoader to load, with a
 * timeout driven by Update's timer, and shows an error with retry until a load succeeds. The view
 * calls AcceptPolicy after its closing fade; AcceptPolicy saves the flag, logs an analytics event
 * and loads the next scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Collections;
using System;
using DTools;

namespace PolicyPopup {
	
	public class PolicyManager : MonoBehaviour {

		[Serializable]
		public class AccountData {
			public string name;
			public string package;
			public int viewStyleIndex;
			public List<string> policyLanguages;
			public List<bool> neededLanguages;
			public List<string> localUrls;
		}
		
		#region fields and properties	

		// links
		public DocLoader docLoader;
		public DTextSource textSource;
		public PolicyView view;
		
		// 'view' settings
		public PolicyViewOrientation viewOrientation;
		public int viewStyleIndex;
		
		// accounts info
		public int accountIndex;
		public List<AccountData> accountDatas;
		
		//
		public bool allowPolicyOnAnyScreen = false;

		// policy acception key in PlayerPrefs
		public const string PREFS_KEY = "PrivacyPolicyAccepted";
		
		/// <summary>
		/// Caches the stored flag: null means PlayerPrefs has not been read yet. The setter writes
		/// PlayerPrefs first, so the cache and the stored value stay in step.
		/// </summary>
		private bool? m_isPolicyAccepted = null;
		private bool IsPolicyAccepted {
			get {
				if (m_isPolicyAccepted == null) {
					// A missing key reads as 0, which counts as not accepted.
					m_isPolicyAccepted = PlayerPrefs.GetInt(PREFS_KEY, 0) == 1;
				}
				return (bool)m_isPolicyAccepted;
			}
			set {
				PlayerPrefs.SetInt(PREFS_KEY, value ? 1 : 0);
				m_isPolicyAccepted = value;
			}
		}

		private float docLoadingTimer = 0f;
		private const float LOADING_TIME_OUT = 10;
		
		#endregion

		/// <summary>
		/// Loads the scene at the next build index, and only once acceptance is stored.
		/// </summary>
		private void TryLoadNextScene() {
			if (IsPolicyAccepted) {
				SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
			}
		}
		
		private void Awake() {
				// if policy is accepted already - load the next scene
				TryLoadNextScene();
		}
		
		private IEnumerator Start() {
				bool retryLoading = false;
				// Account lists are parallel by index: policyLanguages, neededLanguages and
				// localUrls describe the same language at the same position.
				AccountData account = accountDatas[accountIndex];
				
				view.Init(viewOrientation, view.styles[account.viewStyleIndex], textSource);
				view.OnUserRetriesLoading = () => {
					retryLoading = true;
				};
				view.OnUserAcceptsPolicy = AcceptPolicy;
				
				// IndexOf gives -1 when the current language is not listed. Example: languages
				// ["en","de"], needed [true,false], language "de" gives index 1, but it is not
				// needed, so localUrls[0] is used.
				int neededLanguage = account.policyLanguages.IndexOf(textSource.language);
				string url = (neededLanguage >= 0 && account.neededLanguages[neededLanguage]) ? account.localUrls[neededLanguage] : account.localUrls[0];

				// Result is tri-state: null while loading, true on success, anything else on
				// failure. Only true ends the loop.
				while (docLoader.Result != true) { // while it's not loaded succesfully
					view.StartLoading();
					
					// start loading
					docLoader.Init(url, view.styles[account.viewStyleIndex].hypertextColor, view.HrefContainer);
					// Update advances this timer every frame, so resetting it here starts a fresh
					// timeout for each attempt.
					docLoadingTimer = 0f;
					
					// wait while it's loading
					yield return new WaitWhile(() => (docLoader.Result == null) && (docLoadingTimer < LOADING_TIME_OUT));

					// if it didn't load (error) - wait for user action
					if (docLoader.Result != true) {
						view.EndLoading();
						// Cleared before waiting so only a retry tap made after this error resumes
						// the loop.
						retryLoading = false;
						yield return new WaitUntil(() => retryLoading);
					}
				}
				// if policy is loaded - show the text
				view.EndLoading(docLoader.LoadedHeader, docLoader.LoadedText);
		}
		
		private void Update() {
			docLoadingTimer += Time.deltaTime;
		}

		/// <summary>
		/// Invoked by PolicyView through OnUserAcceptsPolicy once the overlay has turned fully
		/// opaque.
		/// </summary>
		private void AcceptPolicy() {
			IsPolicyAccepted = true;
			AnalyticsManager.Instance.LogEvent(AnalyticsManager.Event.AcceptPolicy);
			TryLoadNextScene();
		}
	}

}
