using UnityEngine;

/// <summary>
/// Shows the player's resource amounts, animated through smooth counters, and refreshes each time
/// the panel is enabled.
/// </summary>
public class UIResourcesInfoPanel : UIBase
{
    public GameObject MineralsGroup;
    public GameObject UraniumGroup;
    public GameObject GoldOreGroup;
    public GameObject GemsGroup;

    public UISmoothTextCounter SmoothMineralsCounter;
    public UISmoothTextCounter SmoothUraniumCounter;
    public UISmoothTextCounter SmoothGoldOreCounter;
    public UISmoothTextCounter SmoothGemsCounter;

    protected override void OnEnable()
    {
        base.OnEnable();

        Setup();
    }

    public void Setup()
    {
        GoldOreGroup.SetActive(Feature.GoldOreGUI());
        
        Refresh();
    }

    public void Refresh()
    {
        // Before the user data exists, the counters keep whatever they last showed.
        if (!UserInfo.isInstantinated)
            return;
        
        RefreshValue(SmoothMineralsCounter, UserInfo.get.minerals);
        RefreshValue(SmoothUraniumCounter, UserInfo.get.uranium);
        RefreshValue(SmoothGoldOreCounter, UserInfo.get.gold_ore);
        RefreshValue(SmoothGemsCounter, UserInfo.get.spice);
    }

    void RefreshValue(UISmoothTextCounter smCounter, int value)
    {
        if (smCounter != null)
            smCounter.CounterValue = value;
    }
}
