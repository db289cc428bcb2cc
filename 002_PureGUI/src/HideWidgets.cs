/*
 * Hides and re-shows chosen GUI widgets for the tutorial. A HideWidgets component on an object
 * waits 0.2 s after Start, looks up the PureWidget on each WidgetsShow entry, then hides every
 * WidgetsHide entry and shows every WidgetsShow entry. When the object is disabled, the
 * WidgetsHide entries are made visible and active again. Both directions first hide the tutorial
 * console widget, the "DialogShowSystem" camera and the black root form.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using PureGUI;

/// <summary>
/// Wraps one GameObject whose PureWidget is switched by the tutorial. Init must set RefWidget
/// before Hide or ShowWidget act, since both skip a null widget.
/// </summary>
[Serializable]
public class HideWidget
{
#region Original variables

	public GameObject DisableObject;

	[NonSerialized]
	public PureWidget RefWidget;
	
	private bool isHiden;

#endregion Original variables

#region Original methods

	public void Init()
	{
		RefWidget = DisableObject.GetComponent<PureWidget>();
	}
	
	/// <summary>
	/// After the first hide, later calls do nothing unless Tutorial.RestoreWidgets is set, because
	/// ShowWidget does not clear isHiden. Hiding sets the widget both invisible and inactive.
	/// </summary>
	public void Hide(HideWidgetsType type)
	{
		if(RefWidget)
		{
			if(!isHiden || GlobalConstants.Tutorial.RestoreWidgets)
			{
				if(GlobalConstants.Tutorial.ShowHidden)
				{
					Debug.LogFormat("---[TutorialHideWidgets] {0} Hide widget {2}, hashcode[{1}], scene {3}", type, RefWidget.GetHashCode(), RefWidget, RefWidget.Form.Name);
				}
				isHiden = true;
				RefWidget.Visible = false;
				RefWidget.Active = false;
			}
		}
	}
	
	public void ShowWidget(HideWidgetsType type)
	{
		if(RefWidget)
		{
			if(GlobalConstants.Tutorial.ShowHidden)
			{
				Debug.LogFormat("---[TutorialHideWidgets] {0} Display widget {2}, hashcode[{1}], scene {3}", type, RefWidget.GetHashCode(), RefWidget, RefWidget.Form.Name);
			}
			
			RefWidget.Visible = true;
			RefWidget.Active = true;
		}
	}	

#endregion Original methods	
}

public sealed class InnerWidget
{
#region Original variables

	public string WidgetName;
	public List<PureWidget> Attached;

	public bool WidgetAdded;
	public bool SubstitutionWidget;
		
#endregion Original variables
}

public class HideWidgets : MonoBehaviour
{
#region Original variables

	public HideWidget[] WidgetsShow;
	public HideWidget[] WidgetsHide;

#endregion Original variables	

#region Original methods

	/// <summary>
	/// Only runs when tutorial widgets are configured. The 0.2 s delay lets other objects set up
	/// first.
	/// </summary>
	public void Start()
	{
		if(GlobalConstants.Tutorial.TutorialWidgets != null)
		{
			Invoke("LateInit", 0.2f);
		}
	}
	
	/// <summary>
	/// Only WidgetsShow entries are initialised here. WidgetsHide entries are acted on only if
	/// their RefWidget is already set.
	/// </summary>
	public void LateInit()
	{
		for(int i = WidgetsShow.Length - 1; i >= 0; --i)
		{
			if(WidgetsShow[i] != null)
			{
				WidgetsShow[i].Init();
			}
		}
		
		Hide();
	}
	
	/// <summary>
	/// Disabling this object puts back everything its Hide took away.
	/// </summary>
	public void OnDisable()
	{
		if(GlobalConstants.Tutorial.ShowHidden)
		{
			Debug.LogFormat("---[TutorialHideWidgets] Redisplay {0}", gameObject.name);
		}
		
		Show();
	}
	
	public void Show()
	{
		if(WidgetsHide != null)
		{
			HideWidget consoleWidget = GlobalConstants.Tutorial.TutorialWidgets != null ? GlobalConstants.Tutorial.TutorialWidgets.ConsoleWidget : null;
			if(consoleWidget != null && consoleWidget.RefWidget != null)
			{
				consoleWidget.RefWidget.Active = false;
				consoleWidget.RefWidget.Visible = false;
			}

			Camera cam = FormUtility.FindCameraMainForm("DialogShowSystem");
			if(cam != null)
			{
				cam.gameObject.SetActive(false);
			}

			if(Main.BlackToRootForm)
			{
				Main.BlackToRootForm.Visible = false;
			}

			for(int i = WidgetsHide.Length - 1; i >= 0; --i)
			{
				WidgetsHide[i].ShowWidget(HideWidgetsType.HideWidgets);
			}
		}
	}
	
	/// <summary>
	/// Expects Tutorial.TutorialWidgets to be non-null, as it is when this is reached through
	/// LateInit. Hidden entries use the HideWidgets tag in the log and shown entries use
	/// ReturnWidgets.
	/// </summary>
	public void Hide()
	{
		if(WidgetsHide != null)
		{
			HideWidget consoleWidget = GlobalConstants.Tutorial.TutorialWidgets.ConsoleWidget;
			if(consoleWidget != null && consoleWidget.RefWidget != null)
			{
				consoleWidget.RefWidget.Active = false;
				consoleWidget.RefWidget.Visible = false;
			}

			Camera cam = FormUtility.FindCameraMainForm("DialogShowSystem");
			if(cam != null)
			{
				cam.gameObject.SetActive(false);
			}

			if(Main.BlackToRootForm)
			{
				Main.BlackToRootForm.Visible = false;
			}
				
			foreach (HideWidget current in WidgetsHide)
			{
				if(current != null)
				{
					current.Hide(HideWidgetsType.HideWidgets);
				}
			}
		}
	
		if(WidgetsShow != null)
		{
			foreach (HideWidget current in WidgetsShow)
			{
				if(current != null)
				{
					current.ShowWidget(HideWidgetsType.ReturnWidgets);
				}
			}
		}
	}	

#endregion Original methods
}
