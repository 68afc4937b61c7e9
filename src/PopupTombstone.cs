/*
 * Slides a popup up 100 units into place while fading its CanvasGroup in on enable, and slides it
 * back down while fading out on Hide, showing or hiding its PopupBackground alongside. A
 * transparent child Image blocks raycasts while the slide runs, and the slide's completion removes
 * it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PopupTombstone : PopupAnimation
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

	private const float yOffset = 100;

	private Vector2 positionOrigin;
	private RectTransform raycastBlocker;

	private void OnEnable()
	{
		// The resting position is captured on each enable and is the target of every later slide
		// back up.
		positionOrigin = Rt.anchoredPosition;

		Rt.DOKill();
		// For a resting position (0, 50) the slide starts at (0, -50), yOffset below.
		Rt.anchoredPosition = positionOrigin - yOffset * Vector2.up;
		CreateBlocker();
		Rt.DOAnchorPos(positionOrigin, MainDuration).SetEase(ShowEase).OnComplete(() => 
		{
			DestroyBlocker();
		});

		canvasGroup.alpha = 0;
		canvasGroup.DOFade(1, MainDuration).SetEase(ShowEase);
	}
	
	public override void Show()
	{
		base.Show();
		
		var bg = notParentBackground != null ? notParentBackground : transform.parent.GetComponent<PopupBackground>();
		if (bg != null)
		{
			bg.Show();
		}

		if (gameObject.activeSelf)
		{
			// Shown again while hiding: the slide and fade go back to the resting state.
			Rt.DOKill();
			Rt.DOAnchorPos(positionOrigin, MainDuration).SetEase(ShowEase).OnComplete(() => DestroyBlocker());
			canvasGroup.DOKill();
			// This fade has no completion, so only the slide decides when the blocker goes.
			canvasGroup.DOFade(1, MainDuration).SetEase(ShowEase);
		}
		gameObject.SetActive(true);
	}

	public override void Hide()
	{
		base.Hide();

		if (!gameObject.activeSelf) return;

		var bg = notParentBackground != null ? notParentBackground : transform.parent.GetComponent<PopupBackground>();
		if (bg != null)
		{
			bg.Hide();
		}
		
		Rt.DOKill();
		Vector2 downOffset = positionOrigin - yOffset * Vector2.up;

		CreateBlocker();
		Rt.DOAnchorPos(downOffset, MainDuration).SetEase(HideEase)
		  .OnComplete(() => {
			  // Returns to the resting position before deactivating, so the next OnEnable reads
			  // that position and not the lowered one.
			  Rt.anchoredPosition = positionOrigin;
			  gameObject.SetActive(false);
			  DestroyBlocker();
		  });

		// The fade-out replaces a fade-in still running and eases with the slide.
		canvasGroup.DOKill();
		canvasGroup.DOFade(0, MainDuration).SetEase(HideEase);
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
			raycastBlocker.SetAsLastSibling();
			raycastBlocker.anchoredPosition = Vector2.zero;
			raycastBlocker.localScale = Vector3.one;
			// With isBlockFullscreen the blocker is 9000 units square; otherwise it takes the
			// popup's size.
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
