/*
 * Holds the scan, end-battle and retreat buttons of the battle screen. It forwards scan and
 * end-battle clicks to subscribers through UIAction callbacks. It also colours the scan cost by
 * whether the player can afford it. Callers set ScanCost and then call UpdateWidgets to refresh
 * the cost display.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIFormBattleButtons : UIForm
{
    public FX_Btn ScanButton;
    public FX_Btn EndBattleButton;
    public FX_Btn RetreatButton;
    public UIIconValueCostCounter ScanCostSprite;

    [HideInInspector]
    public int ScanCost;

    public FxFontStyle NormalScanButtonFontStyle;
    public FxFontStyle NotEnoughResourcesScanButtonFontStyle;

    public Vector2 ScanButtonNormalPosition;
    public Vector2 ScanButtonUpPosition;

    private bool _scanButtonUpperMode;

    /// <summary>
    /// The setter moves the scan button right away, choosing between the two anchored positions set
    /// in the inspector.
    /// </summary>
    public bool ScanButtonUpperMode
    {
        get
        {
            return _scanButtonUpperMode;
        }
        set
        {
            _scanButtonUpperMode = value;
            ScanButton.rectTransform.anchoredPosition = !ScanButtonUpperMode ? ScanButtonNormalPosition : ScanButtonUpPosition;
        }
    }

    public UIAction OnScanCallback = new UIAction();
    public UIAction OnEndBattleCallback = new UIAction();

    /// <summary>
    /// Default labels are reapplied on every enable, which overwrites any custom text set earlier
    /// through SetButtonState.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        RetreatButton.FxTextProp.text = GlobalConstants.FormBattleButtonsConstants.RetreatText;
        EndBattleButton.FxTextProp.text = GlobalConstants.FormBattleButtonsConstants.EndBattleText;
        ScanButton.FxTextProp.text = GlobalConstants.FormBattleButtonsConstants.ScanText;
    }

    /// <summary>
    /// A null or empty customButtonText leaves the button's current label unchanged.
    /// </summary>
    public void SetButtonState(FX_Btn button, bool state, string customButtonText = null)
    {
        button.gameObject.SetActive(state);
        if (!string.IsNullOrEmpty(customButtonText))
        {
            button.FxTextProp.text = customButtonText;
        }
    }

    public void HideButtons()
    {
        ScanButton.gameObject.SetActive(false);
        EndBattleButton.gameObject.SetActive(false);
        RetreatButton.gameObject.SetActive(false);
    }

    public void Scan()
    {
        InvokeUIAction(OnScanCallback);
    }

    public void EndBattle()
    {
        InvokeUIAction(OnEndBattleCallback);
    }

    /// <summary>
    /// The cost is always priced in minerals. The font style marks whether the player can pay, and
    /// nothing happens when no cost widget is assigned.
    /// </summary>
    public void UpdateWidgets()
    {
        if (ScanCostSprite != null) 
        {
            CostValueType scanCost = new CostValueType( ScanCost, ResourceType.minerals );
            ScanCostSprite.SetupCost(scanCost, ScanCostEnough(scanCost) ? NormalScanButtonFontStyle : NotEnoughResourcesScanButtonFontStyle, true, TextAnchor.MiddleCenter );
        }
    }

    /// <summary>
    /// Only the resource type comes from cost. The threshold is the ScanCost field plus the current
    /// scan debt. For example, 500 minerals against ScanCost 300 and a debt of 250 gives 500 &lt;
    /// 550, so the cost shows as not affordable.
    /// </summary>
    public bool ScanCostEnough(CostValueType cost)
    {
        return ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "resources", cost.Type.ToString()) >= ScanCost + ClassSingleton<LibModel>.get.GetScanDebt();
    }
}
