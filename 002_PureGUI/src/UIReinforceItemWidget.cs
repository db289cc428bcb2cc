/*
 * Shows one deployed unit group as an icon, a count and a row of level stars. Refresh copies the
 * fields from DeployedUnits into the UnitClass and UnitCount properties, and their setters update
 * the UI. Energy entries show a fixed energy icon instead of a class icon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class UIReinforceItemWidget : UIScrollItem
{
    public FxText CountText;
    public GameObject IconContainer;
    public Image Icon;
    public List<Image> Stars;

    /// <summary>
    /// These fields are serialized but hidden in the inspector. They are set only through the
    /// UnitClass and UnitCount properties.
    /// </summary>
    [SerializeField, HideInInspector]
    private int unitClass;

    [SerializeField, HideInInspector]
    private int unitCount;

    private bool _energy;

    public int UnitClass
    {
        get
        {
            return unitClass;
        }
        set
        {
            // For energy entries, the setter shows the energy icon and leaves the stored unitClass
            // unchanged.
            if (_energy)
            {
                SetupIcon(GlobalConstants.LineScaleWidgetConstants.IconsMapping[LineScaleInfoData.IconType.Energy]);
                return;
            }
            unitClass = value;
            SetupIcon(unitClass.ToString());
        }
    }

    public int UnitCount
    {
        get
        {
            return unitCount;
        }
        set
        {
            // The text is written only when the value differs from the stored count.
            if (unitCount != value)
            {
                unitCount = value;
                CountText.text = unitCount.ToString();
            }
        }
    }

    /// <summary>
    /// Clears every star and then lights the first min(Stars.Count, number). For example, 3 on a
    /// five-star list shows three stars.
    /// </summary>
    public void SetStars(int number)
    {
        for (int i = 0; i < Stars.Count; i++)
        {
            Stars[i].gameObject.SetActive(false);
        }
        number = Mathf.Min(Stars.Count, number);
        for (int i = 0; i < number; i++)
        {
            Stars[i].gameObject.SetActive(true);
        }
    }

    protected override void Refresh(IScrollItemData data)
    {
        base.Refresh(data);
        DeployedUnits deployedUnit = data as DeployedUnits;
        // _energy has to be set before UnitClass is assigned, because the UnitClass setter reads
        // it to choose the icon.
        _energy = deployedUnit.Energy;
        UnitClass = deployedUnit.UnitClass;
        UnitCount = deployedUnit.UnitsCount;  
        SetStars(deployedUnit.UnitLevel);
    }

    private void SetupIcon(string imageId)
    {
        if (Icon.SetImageFromAtlas(imageId))
        {
            IconContainer.SetActive(true);
        }
        else
        {
            IconContainer.SetActive(false);
        }
    }
}
