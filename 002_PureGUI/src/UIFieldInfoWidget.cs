using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Script for controll FieldInfo prefab.
// Holds instances of UI components and defines some specific methods to controll widget's visibility and5 values.
public class UIFieldInfoWidget : UIBehaviour
{
    public FxText Label;

    public FxText Counter;

    public Image Icon;

    [HideInInspector]
    public bool busy;

    public void Refresh(FieldInfoData data)
    {
        Label.text = data.GetName();
        Counter.text = data.CounterValue;
        SetupIcon(data);
    }

    private void SetupIcon(FieldInfoData data)
    {
        // Hidden first, so an unmapped or missing icon leaves no stale sprite.
        Icon.gameObject.SetActive(false);
        if (!GlobalConstants.FieldInfoConstants.IconsMapping.ContainsKey(data.Icon))
        {
            return;
        }

        if (FormUtility.SetImageFromAtlas(Icon, GlobalConstants.FieldInfoConstants.IconsMapping[data.Icon], false, false))
        {
            Icon.gameObject.SetActive(true);
        }
    }
}
