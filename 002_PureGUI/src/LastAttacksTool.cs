/*
 * Shows the last-attacks form with every attack that is neither seen nor already shown. Each
 * listed attack is flagged first_shown, so a later opening skips it. The tool destroys itself when
 * the form is missing or no attacks qualify.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Класс LastAttacksTool.
/// </summary>
public class LastAttacksTool : ToolBase
{
    #region C-tor

    public LastAttacksTool(MapView view)
        : base(view)
    {
    }

    #endregion

    #region Methods

    protected override void Initialize()
    {
    }
    protected override void UnsubscribeToEvents()
    {
    }

    public override void AddForm(string type)
    {
        if (type == typeof(UIFormLastAttacks).Name)
        {
            var proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormLastAttacks));
            AddFormProxy(proxy);
            SetupUIFormAndSetModal<UIFormLastAttacks>(SetupForm, null, true, false);
            proxy.ShowOrHide(true);
        }
    }

    private void SetupForm(UIFormProxy proxy, UIEventArgs args)
    {
        UIFormLastAttacks form = proxy.GetFormInstance<UIFormLastAttacks>();

        if (form != null)
        {
            Subscribe(form.CloseEvent, CloseFormHandler);

            var scrollList = new List<IScrollItemData>();

            for (int i = 0; i < ClassSingleton<LibModel>.Instance.Attacks.Length; i++)
            {
                SyncData.Attack attack = ClassSingleton<LibModel>.Instance.Attacks[i];

                // Flagging first_shown here means an attack is listed at most once, even if it
                // stays unseen. For example, attacks with (seen, first_shown) of (false, false),
                // (true, false) and (false, true) list only the first.
                if (!attack.seen && !attack.first_shown)
                {
                    scrollList.Add(attack);
                    attack.first_shown = true;
                }
            }

            // An empty list closes the tool instead of showing an empty form.
            if (scrollList.Count > 0)
                form.RefreshScroll(scrollList);
            else
                Destroy();
        }
        else
        {
            Destroy();
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormLastAttacks).Name);
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy<UIFormLastAttacks>();
    }

    private void CloseFormHandler(UIEventArgs args)
    {
        Destroy();
    }
    #endregion
}
