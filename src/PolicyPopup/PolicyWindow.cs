/*
 * Holds the references to one popup window's UI parts, plus two write-only properties that push
 * settings onto them. Style copies the font, colors and sprites from a PolicyViewStyle.
 * ContentEnabled shows or hides the content parts while the window object itself stays active,
 * which PolicyView uses during loading. Both properties skip any unassigned reference, so a window
 * may leave some parts empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PolicyPopup {
	public class PolicyWindow : MonoBehaviour {
		
		#region exposed fields and properties

		public Image windowImage;
		public Text headerText;
		public Text mainText;
		public HypertextContainer hrefContainer;
		public Image scrollbarBackImage;
		public Image scrollbarHandleImage;
		public Button agreeButton;
		public Image checkmarkImage;
		public Text agreeText;
		public Button okButton;
		public Text okText;

		public PolicyViewStyle Style { set {
			if (windowImage != null)
				windowImage.sprite = value.windowImageSprite;
			if (headerText != null) {
				headerText.font = value.textFont;
				headerText.color = value.headerTextColor;
			}
			if (mainText != null) {
				mainText.font = value.textFont;
				mainText.color = value.mainTextColor;
			}
			if (agreeText != null) {
				agreeText.font = value.textFont;
				agreeText.color = value.agreeTextColor;
			}
			if (okText != null) {
				okText.font = value.textFont;
				okText.color = value.okTextColor;
			}
			if (scrollbarBackImage != null) {
				scrollbarBackImage.sprite = value.scrollbarBackSprite;
			}
			if (scrollbarHandleImage != null) {
				scrollbarHandleImage.sprite = value.scrollbarHandleSprite;
			}
			if (agreeButton != null) {
				// The true argument lets the search include inactive objects; it checks the
				// button's own object and then its children, and the first Image found gets the
				// sprite.
				agreeButton.GetComponentInChildren<Image>(true).sprite = value.agreeButtonSprite;
			}
			if (okButton != null) {
				okButton.GetComponentInChildren<Image>(true).sprite = value.okButtonSprite;
			}
			if (checkmarkImage != null) {
				checkmarkImage.sprite = value.checkmarkSprite;
			}
		}}
		
		/// <summary>
		/// windowImage, hrefContainer and scrollbarHandleImage are not switched here.
		/// </summary>
		public bool ContentEnabled { set {
			if (headerText != null)
				headerText.gameObject.SetActive(value);
			if (mainText != null)
				mainText.gameObject.SetActive(value);
			if (agreeText != null)
				agreeText.gameObject.SetActive(value);
			if (okText != null)
				okText.gameObject.SetActive(value);
			if (scrollbarBackImage != null)
				scrollbarBackImage.gameObject.SetActive(value);
			if (agreeButton != null)
				agreeButton.gameObject.SetActive(value);
			// Enabling content also shows OK, but PolicyView sets IsChecked to false right after
			// this in the Loaded state, which hides OK again.
			if (okButton != null)
				okButton.gameObject.SetActive(value);
			if (checkmarkImage != null)
				checkmarkImage.gameObject.SetActive(value);
		}}

		#endregion
	}
}
