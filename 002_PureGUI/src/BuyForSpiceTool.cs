/*
 * Runs a game action and, when it fails because resources or builders are short, offers to cover
 * the shortfall with spice in a Yes/Close message box. ExecuteActionWithChecksAndPromptsInternal
 * and the Execute…WithPromptInternal methods are the entry points. They store the follow-up
 * action, callback and parameter in the AfterBuyForSpice fields, and FillBuyForSpiceFormAndShow
 * then saves the dialog text and the purchase action and opens a MessageBoxTool. Yes goes to
 * BuyForSpiceHandler, which makes the purchase and retries the stored action. Close clears the
 * dialog fields and destroys the tool, and ExecuteAfterBuyForSpiceCallback destroys the tool and
 * then runs the stored callback.
 */
using System;

public class BuyForSpiceTool:ToolBase
{
    /// <summary>
    /// Follow-up state: the action to retry after a purchase, plus the callback and its parameter.
    /// The entry points fill these fields and ResetAfterBuyForSpiceVariables clears them.
    /// </summary>
    protected ActionBase AfterBuyForSpiceAction;
    protected CallbackObject AfterBuyForSpiceCallback;
    protected object AfterBuyForSpiceCallbackParam;

    /// <summary>
    /// Dialog state that UpdateMessageBox reads whenever the box is set up or refreshed.
    /// BuyForSpiceAction is what Yes executes, and it is null for the shop prompt.
    /// </summary>
    public ActionBase BuyForSpiceAction;
    public string TitleBuyForSpice = string.Empty;
    public string MessageBuyForSpice = string.Empty;
    public string ButtonBuyForSpice = string.Empty;
    /// <summary>
    /// The resource shown in the message box. spice is displayed as no resource type.
    /// </summary>
    public ResourceType ResourceForBuy = ResourceType.spice;

    public BuyForSpiceTool(MapView view)
        : base(view)
    {
    }

    protected override void Initialize()
    {
    }

    protected override void UnsubscribeToEvents()
    {
    }

    /// <summary>
    /// The form hooks are empty because the dialog is opened through AddMessageBoxTool.
    /// </summary>
    public override void AddForm(string type)
    {
    }

    public override void AddAllForms()
    {
    }

    public override void RemoveAllForms()
    {
    }

    #region UI methods hande
    private void CloseBuyForSpiceHandler(UIEventArgs args)
    {
       // Clears only the dialog fields and leaves the AfterBuyForSpice fields, so a callback
       // stored earlier can still run afterwards.
       BuyForSpiceAction = null;
       TitleBuyForSpice = string.Empty;
       MessageBuyForSpice = string.Empty;
       ButtonBuyForSpice = string.Empty;
       Destroy();
    }

    protected void ResetAfterBuyForSpiceVariables()
    {
        AfterBuyForSpiceAction = null;
        AfterBuyForSpiceCallback = null;
        AfterBuyForSpiceCallbackParam = null;
    }

    private void BuyForSpiceHandler(UIEventArgs args)
    {
        // On success the queued actions are sent, and the original action goes through the full
        // checks again, which may prompt again or run the callback.
        if (ExecuteAction(BuyForSpiceAction))
        {
            View.SendActions(true);
            ExecuteActionWithChecksAndPromptsInternal(AfterBuyForSpiceAction, AfterBuyForSpiceCallback, AfterBuyForSpiceCallbackParam);
        }
        else
        {
            // If the purchase itself fails for lack of a resource, the purchase action goes
            // through the checks. For example, a missing spice result leads there to the spice
            // shop prompt.
            CostValueType result = null;
            if (BuyForSpiceAction != null)
            {
                result = BuyForSpiceAction.GetInsufficientResource(BuyForSpiceAction.GetFirstError());
            }

            if (result != null)
            {
                ExecuteActionWithChecksAndPromptsInternal(BuyForSpiceAction, AfterBuyForSpiceCallback, AfterBuyForSpiceCallbackParam);
            }
            else
            {
                // Any other failure shows the action's Result (skipped when no action is stored),
                // closes the dialog and runs the stored callback.
                if (BuyForSpiceAction != null)
                {
                    ShowMessage(BuyForSpiceAction.Result);
                }
                CloseBuyForSpiceHandler(null);
                ExecuteAfterBuyForSpiceCallback();
            }
        }
    }

    #endregion

    #region Buying stuff
    public void ExecuteActionWithChecksAndPromptsInternal(ActionBase action, CallbackObject cb, object param)
    {
        // A null action means there is nothing to do, so the stored callback runs at once.
        if (action == null)
        {
            ExecuteAfterBuyForSpiceCallback();
            return;
        }

        // Stored before executing so that BuyForSpiceHandler can retry this same action after a
        // purchase.
        AfterBuyForSpiceAction = action;
        AfterBuyForSpiceCallback = cb;
        AfterBuyForSpiceCallbackParam = param;

        action.UpdateAtParameter();

        if (!ExecuteAction(action))
        {
            var res = action.GetInsufficientResource(action.GetFirstError());

            // No missing resource: the limit check either handles the error itself and returns
            // false, or lets control fall through to the final else, which shows Result.
            if (res == null && !CheckStoragesLimitAndCCLevelWithHighligh(action))
            {
                return;
            }

            if (res != null && res.Type == ResourceType.spice)
            {
                ShowBuySpiceDialogInternal(res);
            }
            else if (res != null && res.Type != ResourceType.builders)
            {
                // A missing non-spice resource becomes a BuyResourceForSpiceAction for exactly the
                // missing amount. It is executed with true, and its SpiceNeeded becomes the text
                // of the Yes button.
                var NRact = new BuyResourceForSpiceAction(res.Type, res.Value);
                NRact.Execute(true);

                // The purchase can itself hit a storage or command-center limit. The check then
                // handles it and no dialog opens.
                if (CheckStoragesLimitAndCCLevelWithHighligh(NRact))
                {
                    FillBuyForSpiceFormAndShow(
                        string.Format(GlobalConstants.DialogStrings.NotEnoughFormat, L10N.GetPluralOfResorceTypeEnum(int.MaxValue, res.Type)),
                        string.Format(GlobalConstants.DialogStrings.WantToBuyResourceQuestionFormatR7, L10N.GetPluralOfResorceTypeEnum(res.Value, res.Type, true)),
                        NRact.SpiceNeeded.ToString(),
                        NRact, res.Type);
                }
            }
            else if (res != null && res.Type == ResourceType.builders)
            {
                // Builders are missing: this scans map objects in a BuildingProcessState whose
                // need_builder is non-zero and keeps the one with the smallest At minus server
                // time. For example, differences of 120 and 45 pick the second object. The strict
                // comparison keeps the first object found when two are tied.
                int minorAt = Int32.MaxValue;
                MapObject minorAtObject = null;
                foreach (var objectOnMap in View.MapObjectsGeneral.Values)
                {
                    if (objectOnMap.ObjState is BuildingProcessState &&
                        (int)DictionaryUtils.GetValueOrDefault<string, object>(objectOnMap.Properties, "need_builder", 0) != 0)
                    {
                        if (minorAt > objectOnMap.At - MonoSingleton<SyncQueue>.Get().serverTimeSec)
                        {
                            minorAt = objectOnMap.At - MonoSingleton<SyncQueue>.Get().serverTimeSec;
                            minorAtObject = objectOnMap;
                        }
                    }
                }
                // No matching object was found, so the state is cleared and the tool destroyed
                // without showing any message.
                if(minorAtObject==null)
                {
                    ResetAfterBuyForSpiceVariables();
                    Destroy();
                    return;
                }
                // Offers to finish the chosen object for spice. No resource type is passed, so the
                // dialog defaults to spice.
                FinishNowAction act = new FinishNowAction(minorAtObject.Code, minorAtObject.State, minorAtObject.ObjectId);
                act.Execute(true);
                FillBuyForSpiceFormAndShow(
                    GlobalConstants.DialogStrings.AllBuildersAreBusy,
                    GlobalConstants.DialogStrings.WantFinishBuildingForSpiceQuestion,
                    act.SpiceNeeded.ToString(),
                    act);
            }
            else
            {
                // Reached on a failure that names no resource and has no limit error.
                ShowMessage(action.Result);
                ResetAfterBuyForSpiceVariables();
                Destroy();
            }
        }
        else
        {
            ExecuteAfterBuyForSpiceCallback();
        }
    }

    protected bool CheckStoragesLimitAndCCLevelWithHighligh(ActionBase action)
    {
        // Only a non-empty Result whose first error code is one of these two codes counts.
        // Anything else returns true and the caller continues.
        if (!string.IsNullOrEmpty(action.Result))
        {
            if (action.ErrorCode(action.GetFirstError()) == "storage or collector limit reached" ||
            action.ErrorCode(action.GetFirstError()) == "command center upgrade level mismatch")
            {
                // The highlight path needs a user level of at most MAX_ITEMS, a parent tool and a
                // completed tutorial. It removes the parent's child tool and lets the parent
                // highlight with a dialog. Otherwise this tool is destroyed and Result is shown.
                if (MonoSingleton<UserInfo>.Get().level <= MAX_ITEMS && ParentTool != null && ClassSingleton<LibModel>.Get().TutorialCompleted())
                {
                    ParentTool.RemoveChildTool();
                    View.ResetHighlightClassAndAction();
                    ParentTool.HighlightWithDialog(action);
                    ResetAfterBuyForSpiceVariables();
                }
                else
                {
                    Destroy();
                    ShowMessage(action.Result);
                }
                return false;
            }
        }
        return true;
    }

    private ShopTool FindShopToolInHierarchy()
    {
        // Walks down the ChildTool chain from the view's active tool and returns the first
        // ShopTool, or null.
        ToolBase actTool = View.ActiveTool;
        while (actTool != null)
        {
            if (actTool is ShopTool)
            {
                return actTool as ShopTool;
            }
            actTool = actTool.ChildTool;
        }
        return null;
    }

    protected void OpenBuySpice(object obj)
    {
        // Uses an open ShopTool first, then the active tool's shop, and only then this tool's own
        // shop opener.
        ShopTool st = FindShopToolInHierarchy();
        if (st != null)
        {
            st.OpenCategory(ShopCategory.Supply);
        }
        else if (View.ActiveTool != null)
        {
            View.ActiveTool.OpenShopCategory(ShopCategory.Supply);
        }
        else //global back button
        {
            OpenShopCategoryInternal(ShopCategory.Supply);
        }
    }

    public void ShowBuySpiceDialogInternal(CostValueType res)
    {
        // Replaces any callback the caller stored, so Yes on this prompt leads to the Supply shop.
        // The button shows EnterShop instead of a price, and no purchase action is stored.
        AfterBuyForSpiceCallback = OpenBuySpice;
        FillBuyForSpiceFormAndShow(
            string.Format(GlobalConstants.DialogStrings.NotEnoughFormat, L10N.GetPluralOfResorceTypeEnum(res.Value, ResourceType.spice, false, true)),
            string.Format(GlobalConstants.DialogStrings.WantToBuyResourceQuestionFormatR7, L10N.GetPluralOfResorceTypeEnum(res.Value, ResourceType.spice, false, false)),
            GlobalConstants.DialogStrings.EnterShop,
            null,
            ResourceType.spice);
    }

    private void ExecuteAfterBuyForSpiceCallback()
    {
        // The tool is destroyed before the callback runs. The stored fields are reset only when
        // there is no callback.
        Destroy();

        if (AfterBuyForSpiceCallback != null)
        {
            AfterBuyForSpiceCallback(AfterBuyForSpiceCallbackParam);
        }
        else
        {
            ResetAfterBuyForSpiceVariables();
        }
    }

    private void SetupFormMessageBoxWithParams(UIFormProxy proxy, UIEventArgs args)
    {
        // Setup callback for the message box. It fills the box, clears the view highlight and asks
        // the active tool to update its own highlight.
        UpdateMessageBox(proxy);
        View.ResetHighlightClassAndAction();
        if (View.ActiveTool != null)
        {
            View.ActiveTool.ViewHighlightUpdate();
        }
    }

    private void UpdateMessageBox(UIFormProxy proxy)
    {
        UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form == null)
        {
            return;
        }

        // A spice purchase passes ResourceType.none as the resource to display, while other
        // purchases pass their own resource. The Yes button cost is always labelled as spice.
        if (ResourceForBuy != ResourceType.spice)
        {
            form.SetMessage(UIFormMessageBox.ButtonsSetup.YesClose,
                TitleBuyForSpice,
                MessageBuyForSpice, null,
                null,
                UIFormMessageBox.WindowMode.Normal,
                ResourceForBuy);
        }
        else
        {
            form.SetMessage(UIFormMessageBox.ButtonsSetup.YesClose,
                TitleBuyForSpice,
                MessageBuyForSpice, null,
                null,
                UIFormMessageBox.WindowMode.Normal,
                ResourceType.none);
        }

        form.SetupYesButtonCost(ButtonBuyForSpice, ResourceType.spice);
    }

    public void UpdateFormBuyForSpice()
    {
        // Refreshes an open dialog after the dialog fields change. Does nothing unless the child
        // tool is a MessageBoxTool that has a proxy.
        MessageBoxTool tool = ChildTool as MessageBoxTool;
        if (tool == null)
        {
            return;
        }
        UIFormProxy proxy = tool.GetFormMessageBoxProxy();
        if (proxy != null)
        {
            proxy.SetupWithNullParam(UpdateMessageBoxButton, false);
        }
    }

    private void UpdateMessageBoxButton(UIFormProxy proxy, UIEventArgs args)
    {
        UpdateMessageBox(proxy);
    }

    private void FillBuyForSpiceFormAndShow(string title, string message, string button, ActionBase action, ResourceType resourceType = ResourceType.spice)
    {
        // Everything UpdateMessageBox reads is stored before the box is created, so the setup
        // callback sees the new values.
        BuyForSpiceAction = action;

        TitleBuyForSpice = title;
        MessageBuyForSpice = message;
        ButtonBuyForSpice = button;

        ResourceForBuy = resourceType;

        AddMessageBoxTool(true, SetupFormMessageBoxWithParams, yesCallback: BuyForSpiceHandler, noCallback: CloseBuyForSpiceHandler);
    }

    public void ExecuteBoostActionWithPromptInternal(BoostAction action, string boostPrompt, CallbackObject afterCb, object param, string title)
    {
        // Each entry point resets the follow-up fields before storing its own callback, so an
        // earlier callback does not carry over into this dialog.
        ResetAfterBuyForSpiceVariables();
        AfterBuyForSpiceCallback = afterCb;
        AfterBuyForSpiceCallbackParam = param;
        action.Execute(true);
        FillBuyForSpiceFormAndShow(!String.IsNullOrEmpty(title) ? title : GlobalConstants.DialogStrings.StartBoosting,
            boostPrompt, action.SpiceNeeded.ToString(), action);
    }

    public void ExecuteRequestNowWithPromptInternal(RequestNowAction action, CallbackObject afterCb, object param)
    {
        ResetAfterBuyForSpiceVariables();
        AfterBuyForSpiceCallback = afterCb;
        AfterBuyForSpiceCallbackParam = param;
        action.Execute(true);
        // A missing RequestCost shows 0 on the button.
        var val = action.RequestCost == null ? 0 : action.RequestCost.Value;
            FillBuyForSpiceFormAndShow(GlobalConstants.FormSelectedObjectConstants.RequestNowTitle,
                GlobalConstants.FormSelectedObjectConstants.RequestNowMsg, val.ToString(), action);
    }

    public void ExecuteFinishNowWithPromptInternal(FinishNowAction action, CallbackObject afterCb = null, object param = null)
    {
        ResetAfterBuyForSpiceVariables();
        AfterBuyForSpiceCallback = afterCb;
        AfterBuyForSpiceCallbackParam = param;
        action.Execute(true);
        FillBuyForSpiceFormAndShow(GlobalConstants.DialogStrings.FinishNowQuestion,
            GlobalConstants.DialogStrings.AreYouSure, action.SpiceNeeded.ToString(), action);
    }

    public void ExecuteFinishProductionNowWithPromptInternal(FinishProductionNow action, CallbackObject afterCb = null, object param = null)
    {
        ResetAfterBuyForSpiceVariables();
        AfterBuyForSpiceCallback = afterCb;
        AfterBuyForSpiceCallbackParam = param;
        action.Execute(true);
        FillBuyForSpiceFormAndShow(GlobalConstants.DialogStrings.FinishNowQuestion,
            GlobalConstants.DialogStrings.AreYouSure, action.SpiceNeeded.ToString(), action);
    }

    public void ExecuteBuyShieldWithPromptInternal(BuyShieldAction action, CallbackObject cb, object param)
    {
        ResetAfterBuyForSpiceVariables();
        AfterBuyForSpiceCallback = cb;
        AfterBuyForSpiceCallbackParam = param;
        action.Execute(true);
        FillBuyForSpiceFormAndShow(GlobalConstants.DialogStrings.BuyShieldForSpice,
            GlobalConstants.DialogStrings.AreYouSure, action.SpiceNeeded.ToString(), action);
    }

    public void ExecuteBuyResourceWithPromptInternal(BuyResourceAction action, CallbackObject cb, object param)
    {
        ResetAfterBuyForSpiceVariables();
        AfterBuyForSpiceCallback = cb;
        AfterBuyForSpiceCallbackParam = param;
        action.Execute(true);

        // The item_code parameter must be an int, and the config's Resource entry must name a
        // ResourceType member, or Enum.Parse throws.
        var conf = LibProcessor.GetConfigItemByCode((int)action.Parameters["item_code"]);
        var resType = (ResourceType)Enum.Parse(typeof(ResourceType), conf["Resource"].ToString());
        FillBuyForSpiceFormAndShow(GlobalConstants.DialogStrings.AreYouSure,
           string.Format(GlobalConstants.DialogStrings.BuyResourceForSpiceFormatR8, L10N.GetPluralOfResorceTypeEnum(action.Amount, resType)),
           action.SpiceNeeded.ToString(), action, resType);
    }
   

    public void ExecuteBuyResourceAmountWithPromptInternal(BuyResourceForSpiceAction action, CallbackObject cb, object param)
    {
        ResetAfterBuyForSpiceVariables();
        AfterBuyForSpiceCallback = cb;
        AfterBuyForSpiceCallbackParam = param;
        action.Execute(true);

        // A storage limit stops the purchase. The tool is destroyed and the parent, if there is
        // one, highlights instead, with no dialog.
        if (action.ErrorCode(action.GetFirstNonInsufficientResourceErrorOrFirst()) == "storage or collector limit reached")
        {
            ResetAfterBuyForSpiceVariables();
            Destroy();
            if (ParentTool != null)
            {
                ParentTool.HighlightWithDialog(action);
            }
            return;
        }

        // The title passes int.MaxValue as the count to the plural helper, while the question uses
        // the actual Amount.
        FillBuyForSpiceFormAndShow(
                string.Format(GlobalConstants.DialogStrings.NotEnoughFormat, L10N.GetPluralOfResorceTypeEnum(int.MaxValue, action.Resource, true, true)),
                string.Format(GlobalConstants.DialogStrings.WantToBuyResourceQuestionFormatR7, L10N.GetPluralOfResorceTypeEnum(action.Amount, action.Resource)),
                action.SpiceNeeded.ToString(), action, action.Resource);
    }

    #endregion
}
