/*
 * Shows a reinforce confirmation with a title, a cost counter styled by affordability and a scroll
 * list of deployed units. A loading label is shown until the scroll reports it has initialized.
 * When the units fit the scroll's width, the list is locked and centered and the shadows are
 * hidden; otherwise it scrolls from its default position. Clicks go to
 * `OnReinforceClickedCallback` and `OnCloseClickedCallback`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;

[Serializable]
public class FormReinforceConfirmation : PureForm
{
	public PureWidget FormRootWidget;
	public Callback OnReinforceClickedCallback;
	public Callback OnCloseClickedCallback;
	public PureLORLEBEXLabelWidget TitleSprite;
	public PureLORLEBEXLabelWidget LoadingTextSprite;
    public PureScrollList     ReinforceUnitsScroll;
	
	public IconValueCostCounter ReinforceButtonCostCounter;
	public exSpriteFontStyle UpgradeCostAvailableStyle;
	public exSpriteFontStyle UpgradeCostUnavailableStyle;
    
    public PureWidget         ShadowsGroup;

    int _maxUnscrollableReinforceUnitsCount;
    /// <summary>
    /// `float.MinValue` marks the scroll's default X as not captured yet, so it is read once from
    /// the layout and reused for later centering.
    /// </summary>
    float _scrollDefaultPosition = float.MinValue;

    #region View controls

    public void DisableRoot()
	{
		if (FormRootWidget != null)
			FormRootWidget.Active = false;
	}

	public void EnableRoot()
	{
		if (FormRootWidget != null)
			FormRootWidget.Active = true;
	}

	protected override void OnEnable()
	{
		EnableRoot();
		base.OnEnable();
        LocalizeLocalizableSpritesTexts();
    }
    
    protected override void OnDisable()
    {
        // Re-enables the root so it is active the next time the form is enabled.
        EnableRoot();
        base.OnDisable();

        ReinforceUnitsScroll.ScrollInitializedCallback -= OnReinforceUnitsScrollInitialized;
    }
    #endregion

    #region Localization
    void LocalizeLocalizableSpritesTexts()
	{
        LoadingTextSprite.Text = GlobalConstants.DialogStrings.Loading;
    }
    #endregion
    
    #region Event handling
    void OnReinforceUnitsScrollInitialized(object obj)
    {
        // Removes itself on first call, so each refresh hides the loading label once.
        ReinforceUnitsScroll.ScrollInitializedCallback -= OnReinforceUnitsScrollInitialized;
	    LoadingTextSprite.Active = false;
    }
    #endregion
    
    #region Form updating
    public void SetupForm(string title, CostValueType reinforceCost, bool resourcesAreSufficient, List<DeployedUnits> scrollData)
    {
    	// update confirmation banner form
    	TitleSprite.Text = title;
    	
    	ReinforceButtonCostCounter.Setup(reinforceCost,
    		resourcesAreSufficient ? UpgradeCostAvailableStyle : UpgradeCostUnavailableStyle);
        ReinforceButtonCostCounter.Show();

        UpdateReinforceUnitsScroll(scrollData);

        if (scrollData != null)
            ControlReinforceUnitsScrollXPosition(scrollData);
    }

    void ControlReinforceUnitsScrollXPosition(List<DeployedUnits> scrollData)
    {
        if ( _scrollDefaultPosition == float.MinValue )
            _scrollDefaultPosition = ReinforceUnitsScroll.Transform.X;

        // The integer cast drops partial items. For example, a scroll 600 wide with items 150 wide
        // gives 4.
        _maxUnscrollableReinforceUnitsCount =
            (int) (ReinforceUnitsScroll.Transform.Width/ReinforceUnitsScroll.Item.Transform.Width);

        var isScasrollActive = scrollData.Count > _maxUnscrollableReinforceUnitsCount;

        ShadowsGroup.Active = isScasrollActive;
        ReinforceUnitsScroll.Locked = !isScasrollActive;
        
        // For example, with 3 items of width 150 in a 600-wide scroll, the X becomes default + 300
        // − 225 = default + 75, which centers the row. With 5 items the default X is kept and
        // scrolling is unlocked.
        ReinforceUnitsScroll.Transform.X = isScasrollActive
            ? _scrollDefaultPosition
            : _scrollDefaultPosition + ReinforceUnitsScroll.Transform.Width/2 - ReinforceUnitsScroll.Item.Transform.Width*scrollData.Count/2;
    }

	public void UpdateReinforceUnitsScroll( List<DeployedUnits> scrollData )
	{
	    ReinforceUnitsScroll.Active = false;
        LoadingTextSprite.Active = false;
	    
	    if (scrollData != null)
	    {
	        // Added on each refresh with data and removed either by the handler itself or in
	        // `OnDisable`.
	        ReinforceUnitsScroll.ScrollInitializedCallback += OnReinforceUnitsScrollInitialized;

	        LoadingTextSprite.Active = true;
	        ReinforceUnitsScroll.Active = true;
	        ReinforceUnitsScroll.ResetScrollPosAndBaseItem();
	        ReinforceUnitsScroll.Refresh(scrollData.Cast<IScrollItemData>().ToList());
	    }
	}
	#endregion

	#region Events handling
	private void ReinforceButtonClicked_PureMessage (object sender) 
	{
		if (OnReinforceClickedCallback != null)
			OnReinforceClickedCallback();
	}
	
	private void CloseClicked_PureMessage(object sender) 
	{
		if (OnCloseClickedCallback != null)
			OnCloseClickedCallback();
	}
	#endregion
}
