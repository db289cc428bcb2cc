/*
 * Shows a modal form listing the other accounts passed to the constructor and acts on the player's
 * choice. AddForm fetches the form proxy and makes it modal with SetupForm as the callback.
 * SetupForm subscribes the close and change handlers, fills the scroll list and shows the close
 * button only once the tutorial is completed. Both handlers end in CloseFormHandler. It destroys
 * the tool and then reads the two flags to decide whether to show the permission form and whether
 * to restart the app.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using static SocialAPI;
using UnityEngine;

public class AccountSelectTool : ToolBase
{
	/// <summary>
	/// List of other accounts that the user has played with
	/// </summary>
	private SendSocialStatusResponse.UserData[] _other_accounts;

	/// <summary>
	/// Set only when a chosen account carries user data; it keeps CloseFormHandler from issuing its
	/// own restart after setNewPreferedIdAndRestart has already been asked for one.
	/// </summary>
	private bool _idChanged = false;
	/// <summary>
	/// Starts true so that closing without a choice still leads to the permission form.
	/// </summary>
	private bool _showPermissionForm = true;

	public AccountSelectTool(MapView view, SendSocialStatusResponse.UserData[] other_accounts) : base(view)
	{
		_other_accounts = other_accounts;
	}

	public override void SetupTool()
	{
		// Camera and touch input are unlocked before the base setup runs.
		MonoSingleton<GameCamera>.GetSingleton().UnlockCamera();
		TouchControl.UnlockTouchControlAndGUI();
		base.SetupTool();
	}

	public override void AddForm(string type)
	{
		if (type == typeof(UIFormAccountSelect).Name)
		{
			UIFormProxy form = UIFormManager.Instance.GetFormProxy(typeof(UIFormAccountSelect));
			AddFormProxy(form);

			// SetupForm runs as the callback once the form is set up, so subscriptions and the
			// list fill happen there.
			this.SetupUIFormAndSetModal<UIFormAccountSelect>(SetupForm);

			form.ShowOrHide();
		}
	}

	void SetupForm(UIFormProxy proxy, UIEventArgs args)
	{
		UIFormAccountSelect form = proxy.GetFormInstance<UIFormAccountSelect>();

		if (form != null)
		{
			Subscribe(form.CloseEvent, CloseFormHandler, true);
			Subscribe(form.ChangeAccountEvent, ChangeAccountHandler, true);

			showUserAccountsList();
			// The close button is hidden while the tutorial is incomplete.
			form.ShowOrHideCloseButton(ClassSingleton<LibModel>.GetSingleton().TutorialCompleted());
		}
	}

	public override void AddAllForms()
	{
		AddForm(typeof(UIFormAccountSelect).Name);
	}

	public override void RemoveAllForms()
	{
		CloseFormProxy<UIFormAccountSelect>();
	}

	protected override void Initialize()
	{

	}

	protected override void UnsubscribeToEvents()
	{

	}

	public void showUserAccountsList()
	{
		// With a null or empty list the form keeps whatever contents it already has.
		if (_other_accounts == null || _other_accounts.Length == 0)
		{
			return;
		}

		SetupUIForm<UIFormAccountSelect>(
			(p, a) =>
			{
				var frm = p.GetFormInstance<UIFormAccountSelect>();
				if (frm != null)
				{
				    var lst = new List<IScrollItemData>();
				    // UserData entries go straight into a list of IScrollItemData, so each account
				    // is used as a scroll item as it stands.
				    lst.AddRange(_other_accounts);
					frm.RefreshScroll(lst);
				}
			}
		);
	}

	protected override bool CheckFormsInModel()
	{
		return false;
	}

	void ChangeAccountHandler(UIEventArgs args)
	{
		// A param that is not UserData yields null. The id is then left unchanged, but the account
		// is still marked chosen and the form still closes.
		SendSocialStatusResponse.UserData userData = (args as UIEventArgsWithObj).param as SendSocialStatusResponse.UserData;
		if (userData != null)
		{
			MonoSingleton<App>.GetSingleton().setNewPreferedIdAndRestart(userData.uid);
			
			// New id's doesn't need permissions form
			_showPermissionForm = false;
			_idChanged = true;
		}

		// Runs whether or not user data was found.
		MonoSingleton<SocialAPI>.GetSingleton().SetAccountIsChosen();
		CloseFormHandler(null);
	}

	public override void Destroy(bool stopAllJobs = false)
	{
		base.Destroy(stopAllJobs);
		// The static selected widget is cleared after the base teardown, so a later list starts
		// with nothing selected.
		UIAccountSelectItemWidget.selectedWidget = null;
	}

	void CloseFormHandler(UIEventArgs args)
	{
		// The flags are fields, so they stay readable after Destroy.
		Destroy();

		if (_showPermissionForm && MonoSingleton<SocialConnectionHelper>.isInstantinated)
		{
			MonoSingleton<SocialConnectionHelper>.GetSingleton().ShowPermissionFormIfNeeded();
		}
		
		// For example, closing without a choice while the tutorial is unfinished restarts the app.
		if(!_idChanged && ClassSingleton<LibModel>.isInstantinated && !ClassSingleton<LibModel>.GetSingleton().TutorialCompleted())
		{
			MonoSingleton<App>.GetSingleton().RestartApp();
		}
	}
}
