/*
 * Runs while another player's world is visited: it shows the visit and player forms, and a tap on
 * a map object opens an info-only SelectObjectTool as a child tool. A tap arrives two ways,
 * through a map object's ObjTouched event and through the camera raycast. doNotProcessNext makes
 * the raycast drop the hit right after an object touch, so one tap is not handled twice. The
 * player form is filled from stats read on the visited world and from level config.
 * ReturnHomeHandler requests the home world and destroys the tool, and Destroy clears the visit
 * state.
 */
using System.Collections.Generic;
using UnityEngine;

public class VisitTool : ToolBase
{
    /// <summary>
    /// Set by ObjTouchedHandler and cleared by the next OnRaycastHit, which then returns early; if
    /// no raycast follows, the flag swallows a later hit.
    /// </summary>
    private bool doNotProcessNext = false;

    public VisitTool(MapView view) : base(view) { }

    protected override void Initialize()
    {
        // Only objects already in MapObjectsGeneral at this point get the touch handler.
        SubscribeToHitsEvents();
        GameCamera.Instance.raycastControl.OnRaycastHitCallback += OnRaycastHit;
        // UnsubscribeToEvents removes this handler unconditionally, which is a no-op in C# when it
        // was never added.
        if (Feature.MapObjectHighlightUnderMouse())
            GameCamera.Instance.dragControl.OnMouseMoveCallback += ControlHighlightOnMouseMove;
    }

    protected override void UnsubscribeToEvents()
    {
        // The camera may already be gone at teardown; the touch handlers are removed in Destroy
        // instead.
        if (GameCamera.isInstantinated)
        {
            GameCamera.Instance.raycastControl.OnRaycastHitCallback -= OnRaycastHit;
            GameCamera.Instance.dragControl.OnMouseMoveCallback -= ControlHighlightOnMouseMove;
        }
    }

    #region Event subscribtion
    private void SubscribeToHitsEvents()
    {
        foreach (var obj in View.MapObjectsGeneral.Values)
            obj.ObjTouched += ObjTouchedHandler;
    }

    private void UnsubscribeToHitsEvents()
    {
        foreach (var obj in View.MapObjectsGeneral.Values)
            obj.ObjTouched -= ObjTouchedHandler;
    }
    #endregion

    #region Touches
    private void AddSelectedTool(MapObject selectedObject)
    {
        // Skip event if selected tool already with selected object
        if (selectedObject == null &&
            ChildTool != null && ChildTool is SelectObjectTool ||
            CheckSelectedObjectChildTool(selectedObject))
        {
            RemoveChildTool(false);
        }
        else if (selectedObject != null)
        {
            // A different object replaces any current child tool with a new SelectObjectTool in
            // InfoOnly mode.
            RemoveChildTool(false);
            var tool = new SelectObjectTool(View, selectedObject, false, new Int2(), SelectMode.InfoOnly);
            tool.SetupTool();
            AddChildTool(tool);
        }
    }

    private bool CheckSelectedObjectChildTool(MapObject selectedObject)
    {
        // Compares the selected object by reference.
        return ChildTool != null &&
               ChildTool is SelectObjectTool &&
               (ChildTool as SelectObjectTool).SelectedObject == selectedObject;
    }

    private void ObjTouchedHandler(MapObject obj)
    {
        doNotProcessNext = true;
        AddSelectedTool(obj);
    }
    #endregion

    #region Form management
    public override void AddForm(string type)
    {
        if (type == typeof(UIFormVisit).Name)
        {
            UIFormProxy formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormVisit));
            AddFormProxy(formProxy);
            SetupUIFormAndSetModal<UIFormVisit>(SetupFormVisit, null, false, false);
            formProxy.ShowOrHide(true);
        }
        else if (type == typeof(UIFormPlayer).Name)
        {
            UIFormProxy formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormPlayer));
            AddFormProxy(formProxy);
            SetupUIFormAndSetModal<UIFormPlayer>(SetupFormPlayer, null, false, false);
            formProxy.ShowOrHide(true);
        }
        else if (type == typeof(UIFormWebSettingsButtons).Name)
        {
            UIFormProxy formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormWebSettingsButtons));
            AddFormProxy(formProxy);
            formProxy.SetupForm(false);
            // This form is shown on "MainCanvas" without the modal setup, and AddAllForms does not
            // add it, so it appears only when asked for by name.
            formProxy.ShowOrHide(true, "MainCanvas");
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormVisit).Name);
        AddForm(typeof(UIFormPlayer).Name);
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy(GetFormProxy(typeof(UIFormPlayer)));
        CloseFormProxy(GetFormProxy(typeof(UIFormVisit)));

        CloseFormProxy<UIFormWebSettingsButtons>();
    }

    /// <summary>
    /// Configure the form.
    /// </summary>
    private void SetupFormVisit(UIFormProxy proxy, UIEventArgs param)
    {
        UIFormVisit f = proxy.GetFormInstance<UIFormVisit>();
        if (f == null)
        {
            return;
        }

        Subscribe(f.ReturnHomeEvent, ReturnHomeHandler);
    }

    /// <summary>
    /// Configure the form.
    /// </summary>
    private void SetupFormPlayer(UIFormProxy proxy, UIEventArgs param)
    {
        UIFormPlayer f = proxy.GetFormInstance<UIFormPlayer>();
        if (f == null)
        {
            return;
        }

        int pLevel = UserInfo.Instance.visitUserLevel;
        int experience = 0;
        int fame = 0;
        // The reads run through ExecuteOnWorld on visit_world, so the exp and fame values come
        // from the visited world.
        ClassSingleton<LibModel>.Instance.ExecuteOnWorld(ClassSingleton<LibModel>.Instance.visit_world, () =>
        {
            experience = LibModel.Instance.Get("user", "stats", "exp");
            fame = LibModel.Instance.Get("user", "stats", "fame");
        });

        // For level 5, nextLevelExp comes from the level 5 entry and experiencePrev from the level
        // 4 entry; a missing entry, such as level 0 for a level 1 player, leaves the value at 0.
        Dictionary<string, object> levelInfo = LibProcessor.GetConfigLevelsByCode(pLevel);
        Dictionary<string, object> prevLevelInfo = LibProcessor.GetConfigLevelsByCode(pLevel - 1);

        int nextLevelExp = 0;
        int experiencePrev = 0;
        if (prevLevelInfo != null)
            experiencePrev = (int)prevLevelInfo["exp"];
        if (levelInfo != null)
            nextLevelExp = (int)levelInfo["exp"];

        f.ResetForm();
        f.SetupFormValues(UIFormPlayer.Mode.Normal, nextLevelExp, experiencePrev, experience, pLevel, fame, UserInfo.Instance.visitUserName, null, string.Empty, 0, true, LibModel.Instance.IsSquadWarVisit);
        f.UpdateWidgets();
    }
    #endregion

    #region Removal
    public override void Destroy(bool stopAllJobs = false)
    {
        // Cleared before the _isDestroying guard, so it is reset even when Destroy is called
        // again.
        if (ClassSingleton<LibModel>.isInstantinated)
            ClassSingleton<LibModel>.Instance.SquadWarVisit = false;

        if (_isDestroying) return;

        if (SocialConnectionHelper.isInstantinated)
            SocialConnectionHelper.Instance.Reset();

        // The per-object touch handlers are removed here, because UnsubscribeToEvents only
        // detaches the camera callbacks.
        UnsubscribeToHitsEvents();
        ClearAllMessages();

        base.Destroy(stopAllJobs);
    }
    #endregion

    #region Handlers
    private void OnRaycastHit(Vector3 hit)
    {
        if (doNotProcessNext)
        {
            doNotProcessNext = false;
            return;
        }

        if (CameraCallbacksCheck() == false)
            return;

        // Only the hit's x and z choose the grid cell, and the height is ignored.
        Int2 loc = Int2.CreateFromFloat(hit.x, hit.z, true);
        // When no object is found at the cell, AddSelectedTool gets null and closes any open
        // SelectObjectTool.
        AddSelectedTool(FindObjectForPosition(loc));
    }

    private void ReturnHomeHandler(UIEventArgs args)
    {
        // SquadWarVisit is copied here before Destroy below clears it, so this line must stay
        // ahead of the Destroy call.
        LibModel.Instance.RequestSquadInfo = ClassSingleton<LibModel>.Instance.SquadWarVisit;
        App.Instance.SendNeedWorldRequest(false, false);
        App.Instance.SetBlurScreen(GlobalConstants.LoadingTextStrings.ReturningHome, true, false, false);
        Destroy(false);
    }
    #endregion
}
