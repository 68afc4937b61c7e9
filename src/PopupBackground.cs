/*
 * Fades the Image in from transparent to its colour on enable and out again on Hide, deactivating
 * the object when the fade-out ends.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class PopupBackground : PopupAnimation
{
	private Image _img;
	private Image img
	{
		get 
		{
			if (_img == null)
			{
				_img = GetComponent<Image>();
			}
			return _img;
		}
	}

	private Color origin;
	private void OnEnable()
	{
		// Hide's completion puts the full colour back before deactivating, so the next enable
		// reads the opaque colour as origin.
		origin = img.color;

		img.DOKill();
		img.color = origin.WithAlpha(0);
		img.DOColor(origin, MainDuration).SetEase(ShowEase);
	}

	public override void Show()
	{
		base.Show();
		if (gameObject.activeSelf)
		{
			// Shown again while hiding: the fade-out is replaced by a fade back to the colour.
			img.DOKill();
			img.DOColor(origin, MainDuration).SetEase(ShowEase);
		}
		gameObject.SetActive(true);
	}

	public override void Hide()
	{
		base.Hide();

		if (!gameObject.activeSelf) return;

		img.DOKill();
		var hide = origin.WithAlpha(0);
		img.DOColor(hide, MainDuration).SetEase(HideEase).OnComplete(() => {
			img.color = origin;
			gameObject.SetActive(false);
		});
	}
}
