/*
 * Labels a TV button on enable, raises ButtonClickedEvent on click, and shows or hides a badge
 * with TVHelper's count of new attacks.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFormTVButton : UIForm
{
    const int MAX_ATTACKS_COUNT = 20;

    public UIAction ButtonClickedEvent = new UIAction();

    public FxText buttonText;
    public GameObject counterGroup;
    public FxText newCounter;

    public void OnButtonClick() 
    {
        InvokeUIAction(ButtonClickedEvent);
    }

    protected override void Awake()
    {
        base.Awake();
    }

    public float WebYPos = 159;

    protected override void OnEnable() 
    {
        base.OnEnable();
        buttonText.text = GlobalConstants.FormTVConstants.TVText;
    }

    public void UpdateReplaysCounter() 
    {
        counterGroup.SetActive(MonoSingleton<TVHelper>.get.NewAttacksCount > 0);
        // Counts above MAX_ATTACKS_COUNT show "!": for example 20 shows "20" and 21 shows "!". At
        // 0 the whole group is hidden above.
        newCounter.text = (MonoSingleton<TVHelper>.get.NewAttacksCount <= MAX_ATTACKS_COUNT) ? MonoSingleton<TVHelper>.get.NewAttacksCount.ToString() : "!";
    }

    public void HideCounter() 
    {
        counterGroup.SetActive(false);
    }
}
