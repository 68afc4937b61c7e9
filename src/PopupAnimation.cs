/*
 * Base of the popup animations: Show and Hide register or unregister the popup with Escape, play
 * the optional sound, raise the start callback at once and the after callback MainDuration seconds
 * later.
 */
using System;
using DG.Tweening;
using UnityEngine;

[DTools.Note("Popup Animation")]
public abstract class PopupAnimation : EscapeBehaviour
{
	public float MainDuration { get; protected set; } = 167 / 1000f;

	[Header("Show/Hide Sounds")]
	public AudioComponent soundShow;
	public AudioComponent soundHide;

	protected Ease ShowEase { get; set; } = Ease.Linear;
	protected Ease HideEase { get; set; } = Ease.Linear;

	public Action OnStartShow;
	public Action OnStartHide;
	public Action OnAfterShow;
	public Action OnAfterHide;

	public virtual void Show()
	{
		Escape.Connect(this);

		soundShow?.Execute();
		OnStartShow?.Invoke();
		// This timer is separate from subclass tweens, so killing those does not stop OnAfterShow.
		DOTween.Sequence().AppendInterval(MainDuration).AppendCallback(() => OnAfterShow?.Invoke());
	}

	public virtual void Hide()
	{
		Escape.Disconnect(this);

		soundHide?.Execute();
		OnStartHide?.Invoke();
		DOTween.Sequence().AppendInterval(MainDuration).AppendCallback(() => OnAfterHide?.Invoke());
	}
}
