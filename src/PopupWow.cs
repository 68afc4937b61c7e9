/*
 * Scales a popup up from zero to full size on enable and down to zero on Hide, deactivating it at
 * the end, and shows or hides its PopupBackground with it. A transparent child Image the size of
 * the popup blocks raycasts while a scale tween runs, and the tween's completion removes it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PopupWow : PopupAnimation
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

	[Header("Background (if needed and not a parent)")]
	public PopupBackground notParentBackground;

	private RectTransform raycastBlocker;

	private void OnEnable()
	{
		Rt.DOKill();
		Rt.localScale = Vector3.zero;
		CreateBlocker();

		// ShowEase becomes OutExpo on the first enable and stays so, which also sets the ease of
		// the scale back up in Show.
		ShowEase = Ease.OutExpo;
		Rt.DOScale(1, MainDuration).SetEase(ShowEase).OnComplete(() => 
		{
			DestroyBlocker();
		});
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
			// Shown again while hiding: the hide tween is replaced by one back to full size.
			Rt.DOKill();
			Rt.DOScale(1, MainDuration).SetEase(ShowEase).OnComplete(() => DestroyBlocker());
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
		CreateBlocker();
		// The scale is left at zero; the next OnEnable starts from zero anyway.
		Rt.DOScale(0, MainDuration).SetEase(HideEase).OnComplete(() => {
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
			raycastBlocker.SetAsLastSibling();
			raycastBlocker.anchoredPosition = Vector2.zero;
			raycastBlocker.localScale = Vector3.one;
			// Unlike the fade and slide popups, the blocker here always matches the popup's size.
			raycastBlocker.sizeDelta = Rt.sizeDelta;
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
