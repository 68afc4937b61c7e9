/*
 * Runs the policy popup for one orientation as a state machine over None, Loading, Error, Loaded
 * and Done. Callers ask for states through StartLoading and EndLoading. The state setter only
 * records a pending state, and Update applies it by showing or hiding the main window, error
 * window and spinner. Update also fades the overlay out until Done, then back in, and calls
 * OnUserAcceptsPolicy once it is fully opaque. Init must run first: it picks the window pair,
 * applies the style, fills localized texts and rewires the buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using System;
using DTools;

namespace PolicyPopup {
	public class PolicyView : MonoBehaviour {
		
		#region private types
		
		private enum State {
			None,
			Loading,
			Error,
			Loaded,
			Done
		}

		#endregion

		#region exposed fields and properties

		// animation settings
		[Header("Animation")]
		public Image overlayImage;
		public float transitionsDuration = 0.5f;
		
		public Image loadingImage;
		public float loadingDeltaRotation = 1.0f;
		
		// different windows for different orientations
		[Header("Windows")]
		public PolicyWindow windowLandscape;
		public PolicyWindow errorLandscape;
		public PolicyWindow windowPortrait;
		public PolicyWindow errorPortrait;
		
		// styles list
		[Header("Styles")]
		public List<PolicyViewStyle> styles;
		
		// redirected user actions
		public Action OnUserRetriesLoading;
		public Action OnUserAcceptsPolicy;
		
		#endregion
		
		#region private fields and properties
		
		private Color overlayColorTransparent;
		private Color overlayColorOpaque;
		
		private PolicyWindow window;
		private PolicyWindow errorWindow;

		bool m_isChecked = false;
		/// <summary>
		/// Showing the checkmark and the OK button together means the user can only confirm after
		/// ticking agree.
		/// </summary>
		private bool IsChecked {
			get { return m_isChecked; }
			set { window.checkmarkImage.enabled = value;
				  window.okButton.gameObject.SetActive(value);
				  m_isChecked = value;
			}
		}
		
		State? m_currentState = null;
		/// <summary>
		/// The getter reports the applied state, and the setter only queues a different value in
		/// m_nextState. Reads right after an assignment still return the old state until Update
		/// commits it.
		/// </summary>
		private State CurrentState {
			get {
				if (m_currentState == null)
					m_currentState = State.None;
				return (State)m_currentState;
			}
			set {
				if (m_currentState != value)
					m_nextState = value;
			}
		}
		State? m_nextState = null;

		#endregion

		#region public properties

		public HypertextContainer HrefContainer {
			get { return window.hrefContainer; }
		}

		#endregion

		#region public section

		public void Init(PolicyViewOrientation orientation, PolicyViewStyle style, DTextSource textSource) {
			switch (orientation) {
			case PolicyViewOrientation.Landscape:
				window = windowLandscape;
				errorWindow = errorLandscape;
				break;
			case PolicyViewOrientation.Portrait:
				window = windowPortrait;
				errorWindow = errorPortrait;
				break;
			}
			
			// All four windows start hidden; Update turns the chosen ones on per state.
			windowLandscape.gameObject.SetActive(false);
			errorLandscape.gameObject.SetActive(false);
			windowPortrait.gameObject.SetActive(false);
			errorPortrait.gameObject.SetActive(false);

			window.Style = style;
			errorWindow.Style = style;
			
			window.headerText.text = string.Empty;
			window.mainText.text = string.Empty;
			window.agreeText.text = textSource.GetLocalText("agree");
			window.okText.text = textSource.GetLocalText("button_ok");
			errorWindow.mainText.text = textSource.GetLocalText("no_connection");
			errorWindow.okText.text = textSource.GetLocalText("try_again");
			
			// Clearing runtime listeners first means calling Init again does not stack duplicate
			// handlers.
			window.agreeButton.onClick.RemoveAllListeners();
			window.agreeButton.onClick.AddListener(() => {
				IsChecked = !IsChecked;
			});
			window.okButton.onClick.RemoveAllListeners();
			// OK does not accept directly: Done starts the closing fade, and acceptance fires when
			// that fade ends.
			window.okButton.onClick.AddListener(() => {
				CurrentState = State.Done;
			});
			errorWindow.okButton.onClick.RemoveAllListeners();
			errorWindow.okButton.onClick.AddListener(() => {
				if (OnUserRetriesLoading != null)
					OnUserRetriesLoading();
			});
			
			// Keeps the overlay's RGB and varies only alpha. Starting opaque lets the popup fade
			// in.
			overlayColorTransparent = new Color(overlayImage.color.r, overlayImage.color.g, overlayImage.color.b, 0f);
			overlayColorOpaque = new Color(overlayImage.color.r, overlayImage.color.g, overlayImage.color.b, 1f);
			overlayImage.color = overlayColorOpaque;
			overlayImage.raycastTarget = false; // allow raycasts while closed
			
			loadingImage.sprite = style.loadingSprite;
			loadingImage.gameObject.SetActive(true);
		}
		
		public void StartLoading() {
			CurrentState = State.Loading;
		}
		
		public void EndLoading(string header = null, string main = null) {
			if (string.IsNullOrEmpty(main) || string.IsNullOrEmpty(header)) {
				CurrentState = State.Error;
			} else {
				window.headerText.text = header;
				window.mainText.text = main;
				CurrentState = State.Loaded;
			}
		}
		
		#endregion

		#region private section
		
		private void Update() {
			// delayed transition
			if (m_nextState != null && m_nextState != CurrentState) {
				switch (m_nextState) {
				case State.Loading:
					window.gameObject.SetActive(true);
					window.ContentEnabled = false;
					loadingImage.gameObject.SetActive(true);
					errorWindow.gameObject.SetActive(false);
					break;
				case State.Error:
					window.gameObject.SetActive(false);
					loadingImage.gameObject.SetActive(false);
					errorWindow.gameObject.SetActive(true);
					break;
				case State.Loaded:
					window.gameObject.SetActive(true);
					window.ContentEnabled = true;
					// Each successful load resets agree, which hides OK until the user ticks it
					// again.
					IsChecked = false;
					loadingImage.gameObject.SetActive(false);
					errorWindow.gameObject.SetActive(false);
					break;
				case State.Done:
					overlayImage.raycastTarget = true; // disable raycasts after closing
					break;
				}
				
				m_currentState = m_nextState;
			}
			
			if (CurrentState != State.Done) {
				if (overlayImage.color.a > 0f)
					overlayImage.color = Color.Lerp(overlayColorTransparent, overlayColorOpaque, overlayImage.color.a - (Time.deltaTime / transitionsDuration));
			} else {
				if (overlayImage.color.a < 1f) {
					overlayImage.color = Color.Lerp(overlayColorTransparent, overlayColorOpaque, overlayImage.color.a + (Time.deltaTime / transitionsDuration));
					// when overlay is closed fully...
					if (overlayImage.color.a == 1f) {
						if (OnUserAcceptsPolicy != null)
							OnUserAcceptsPolicy();
					}
				}
			}
			if (CurrentState == State.Loading) {
				// Turns the spinner by loadingDeltaRotation degrees per frame around its own z
				// axis.
				loadingImage.transform.Rotate(Vector3.forward, loadingDeltaRotation, Space.Self);
			}
		}
		
		private void LateUpdate() {
			switch (CurrentState) {
			case State.Loading:
				break;
			}
		}
		
		#endregion
	}
}
