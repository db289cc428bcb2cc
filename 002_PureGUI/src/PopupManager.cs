/*
 * A static queue that shows popups one at a time. ShowPopups adds entries and starts display only
 * when nothing is queued or shown. ShowNextPopup takes the next entry, picks the form from
 * popup_type, and subscribes itself to that form's OnClosed, so closing one popup shows the next.
 * CurrentPopup holds the popup being shown, and the Is…Active checks read it.
 */
using System.Collections.Generic;

public class PopupManager
{
static PopupInterface _currentPopup;
static Queue<PopupParameters> popups = new Queue<PopupParameters>();
public static PopupInterface CurrentPopup
{
get { return _currentPopup; }
set { _currentPopup = value; }
}
public static void ShowPopups(PopupParameters[] parameters)
{
// Only an empty queue with no popup showing starts display; otherwise the popup already showing
// will pull the new entries when it closes.
bool show_next_popup = popups.Count == 0 && CurrentPopup == null;
for (int i = 0; i < parameters.Length; i++)
{
popups.Enqueue(parameters[i]);
}
if (show_next_popup)
{
ShowNextPopup(null);
}
}

/// <summary>
/// Called with null to start, and with the closing popup as sender from OnClosed; it unsubscribes
/// from that popup so reused forms do not collect handlers.
/// </summary>
static void ShowNextPopup(PopupInterface sender)
{
if (sender != null)
{
sender.OnClosed -= ShowNextPopup;
CurrentPopup = null;
}
if (popups.Count == 0)
{
return;
}
PopupParameters pp = popups.Dequeue();
// Preloader entries drop the blur screen and show the preloader before the popup opens.
if (pp.show_preloader)
{
MonoSingleton<App>.get.DisableBlurScreen();
MonoSingleton<App>.get.ShowFormPreloader();
}
PopupInterface popup;
string popupType = GetPopupType(pp);
// An empty popup_type becomes "custom", and any unknown type also uses FormCustomWindow.
switch (popupType)
{
case "custom":
popup = MonoSingleton<GUIBehaviour>.get.FindForm<FormCustomWindow>();
break;
case "info":
popup = MonoSingleton<GUIBehaviour>.get.FindForm<FormPopup>();
break;
case "warning":
popup = MonoSingleton<GUIBehaviour>.get.FindForm<FormPopupWarning>();
break;
default:
popup = MonoSingleton<GUIBehaviour>.get.FindForm<FormCustomWindow>();
break;
}
// If no form is found, the entry is dropped and nothing subscribes to OnClosed, so this call
// dequeues nothing more.
if (popup != null)
{
CurrentPopup = popup;
if (popup.GetType() == typeof(FormPopupWarning))
{
// Warning popups hide the preloader that a preloader entry may have shown.
MonoSingleton<App>.get.HidePreloader();
}
popup.OnClosed += ShowNextPopup;
MonoSingleton<App>.get.ShowPopup(pp, popup);
}
}
static string GetPopupType(PopupParameters pp)
{
if (string.IsNullOrEmpty(pp.popup_type)) return "custom";
return pp.popup_type;
}

public static bool IsAnyPopupActive()
{
// With no current popup, no popup counts as active.
if (CurrentPopup == null) return false;
return CurrentPopup.IsActive();
}

public static bool IsWarningPopupActive()
{
if (CurrentPopup == null) return false;
return CurrentPopup.GetType() == typeof(FormPopupWarning) && CurrentPopup.IsActive();
}
}
