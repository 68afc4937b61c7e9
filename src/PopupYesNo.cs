/*
 * Adds yes and no buttons to a PopupView: DefineOptions binds two actions, and a click on either
 * button runs its action and then detaches both listeners.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PopupYesNo : PopupView
{
	[Header("Yes / No")]
	public Button btnYes;
	public Button btnNo;

	protected Action actionYes, actionNo;

	public void DefineOptions(Action actionYes, Action actionNo)
	{
		// Removing first keeps repeated calls from stacking listeners.
		RemoveDefinedListeners();

		this.actionYes = actionYes;
		this.actionNo = actionNo;

		btnYes.onClick.AddListener(YesListener);
		btnNo.onClick.AddListener(NoListener);
	}
	
	private void YesListener() 
	{ 
		actionYes?.Invoke();
		RemoveDefinedListeners();
	}

	private void NoListener() 
	{ 
		actionNo?.Invoke();
		RemoveDefinedListeners();
	}

	private void RemoveDefinedListeners()
	{
		btnYes.onClick.RemoveListener(YesListener);
		btnNo.onClick.RemoveListener(NoListener);
	}
}
