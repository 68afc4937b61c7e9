/*
 * Drives a popup through its PopupAnimation: Show writes the localized message with each replace
 * code substituted, then runs the animation; Hide runs the hide animation. Callbacks passed to
 * either are stored and invoked when the animation reports its start or end, and IsActive turns
 * true after showing and false as hiding starts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[DTools.Note("Popup View")]
public class PopupView : MonoBehaviour
{	
	[Header("Animation")]
	public PopupAnimation animation;

	[Header("Localization source")]
	[Tooltip("Null - default")]
	public DTools.DTextSource localizationSource;

	[Header("Main message")]
	[Tooltip("Null - ignore")]
	public Text msgText;
	public string localeKeyMsg;
	public string[] replaceCodes;

	public bool IsActive { get; protected set; }

	private Action OnStartShow, OnStartHide, OnAfterShow, OnAfterHide;

	private void Start()
	{
		animation.OnStartShow 	= StartShow;
		animation.OnStartHide 	= StartHide;
		animation.OnAfterShow 	= AfterShow;
		animation.OnAfterHide 	= AfterHide;
	}

	public void Show(params string[] replacementValues) { Show(null, null, replacementValues); }
	public void Show(Action after, params string[] replacementValues) { Show(null, after, replacementValues); }
	public void Show(Action before, Action after, params string[] replacementValues)
	{
		OnStartShow = before;
		OnAfterShow = after;
		
		if (msgText != null)
		{
			int countSubstitutions = replaceCodes.Length;
			// The number of values must match replaceCodes exactly, or Show throws before the
			// animation starts.
			if (replacementValues.Length != countSubstitutions) { throw new IndexOutOfRangeException("Wrong substring replacement settings!"); }

			// Literal backslash-n pairs in the text become line breaks.
			string localizedMsg = (localizationSource ?? DTools.DLocalizationManager.Instance).GetLocalText(localeKeyMsg).Replace("\\n", "\n");
			// With replaceCodes {"{0}"} and value "5", "Lives: {0}" becomes "Lives: 5"; codes
			// apply in order, so a value holding a later code is replaced too.
			for (int i = 0; i < countSubstitutions; i++) { localizedMsg = localizedMsg.Replace(replaceCodes[i], replacementValues[i]); }

			msgText.text = localizedMsg;
		}

		animation.Show();
	}

	public void Hide() { Hide(null, null); }
	public void Hide(Action after) { Hide(null, after); }
	public void Hide(Action before, Action after)
	{
		OnStartHide = before;
		OnAfterHide = after;

		animation.Hide();
	}

	protected virtual void StartShow()
	{
		OnStartShow?.Invoke();
	}

	protected virtual void AfterShow()
    {
		IsActive = true;
		OnAfterShow?.Invoke();
	}
	
	protected virtual void StartHide()
    {
		IsActive = false;
		OnStartHide?.Invoke();
	}

	protected virtual void AfterHide()
    {
		OnAfterHide?.Invoke();
	}

}
