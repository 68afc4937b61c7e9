/*
 * Fades a popup's CanvasGroup in on enable and out on Hide, showing or hiding its PopupBackground
 * with it, either the assigned one or one on the parent. While a fade runs, a transparent child
 * Image laid over the popup catches raycasts so clicks do not reach the controls beneath; the
 * fade's completion removes it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PopupFade : PopupAnimation
{
	private RectTransform m_rt;
	private RectTransform Rt {
		get {
			if (m_rt == null)
			{
				m_rt = (RectTransform)transform;
			}
			return m_rt;
		}
	}

	public CanvasGroup canvasGroup;
	
	[Header("Background (if needed and not a parent)")]
	public PopupBackground notParentBackground;

	[Header("Should Animation Block All Raycasts?")]
	public bool isBlockFullscreen;

	private RectTransform raycastBlocker;

	private void OnEnable()
	{
		CreateBlocker();

		canvasGroup.alpha = 0;
		canvasGroup.DOFade(1, MainDuration).SetEase(ShowEase).OnComplete(() =>
		{
			DestroyBlocker();
		});
	}
	
	public override void Show()
	{
		base.Show();

		// Unity's null check treats a missing or destroyed background as none; a popup without a
		// parent would throw here.
		var bg = notParentBackground != null ? notParentBackground : transform.parent.GetComponent<PopupBackground>();
		if (bg != null)
		{
			bg.Show();
		}

		if (gameObject.activeSelf)
		{
			// Shown again while hiding: the fade-out is replaced by a fade back in.
			canvasGroup.DOKill();
			canvasGroup.DOFade(1, MainDuration).SetEase(ShowEase).OnComplete(() => DestroyBlocker());
		}
		gameObject.SetActive(true);
	}

	public override void Hide()
	{
		base.Hide();

		// An already inactive popup gets only the base sound and callbacks; its background is left
		// as it is.
		if (!gameObject.activeSelf) return;

		var bg = notParentBackground != null ? notParentBackground : transform.parent.GetComponent<PopupBackground>();
		if (bg != null)
		{
			bg.Hide();
		}

		CreateBlocker();

		// Stops a fade-in still running, so its completion keeps the blocker.
		canvasGroup.DOKill();
		canvasGroup.DOFade(0, MainDuration).SetEase(HideEase).OnComplete(() => {
			gameObject.SetActive(false);
			DestroyBlocker();
		});
	}
	
	private void CreateBlocker()
	{
		if (raycastBlocker == null)
		{
			var go = new GameObject("RaycastBlocker");
			go.transform.parent = transform;

			var im = go.AddComponent<Image>();
			im.sprite = null;
			im.color = Color.clear;
			im.raycastTarget = true;

			raycastBlocker = (RectTransform)go.transform;
			// As last sibling it draws above the other children, so it is hit first.
			raycastBlocker.SetAsLastSibling();
			raycastBlocker.anchoredPosition = Vector2.zero;
			raycastBlocker.localScale = Vector3.one;
			// With isBlockFullscreen the blocker is 9000 units square, centred on the popup;
			// otherwise it matches the popup's size.
			raycastBlocker.sizeDelta = isBlockFullscreen ? 9000 * Vector2.one : Rt.sizeDelta;
		}
	}

	private void DestroyBlocker()
	{
		if (raycastBlocker != null)
		{
			Destroy(raycastBlocker.gameObject);
		}
	}
}
