/*
 * Scroll-list item for a reinforcement entry, showing an icon, a count and level stars, or an
 * energy resource instead of a unit. Refresh must set _energy before assigning UnitClass, because
 * the setter reads it to choose between the energy icon and the unit icon. Energy entries show no
 * stars.
 */
using System;
using PureGUI;
using UnityEngine;

[Serializable]
public class ReinforceItemWidget : PureScrollItem
{
    public PureLORLEBEXLabelWidget CountText;
    public PureSprite Icon;

    public PureWidget StarsGroup;
    public PureSprite Star1;
    public PureSprite Star2;
    public PureSprite Star3;
    public PureSprite Star4;
    public PureSprite Star5;
    public PureSprite Star6;

    public string LayerName = "PureGUI_Clipping";

    private PureSprite[] _starsArray = new PureSprite[6];
    private bool _starsArrayInited;

    [SerializeField]
    private int unitClass;

    [SerializeField]
    private int unitCount;

    private bool _energy;

    public static string WidgetName = string.Empty;

    public int UnitClass {
        get {
            return unitClass;
        }

        set {
            // For energy entries, the energy resource icon is shown and the stored unitClass keeps
            // its previous value.
            if (_energy) {
                FormUtility.SetIcon(ref Icon, ResourceType.energy.ToString(), LayerName, false);
                return;
            }
            unitClass = value;
            FormUtility.SetIcon(ref Icon, unitClass, LayerName, true);
        }
    }

    public int UnitCount {
        get {
            return unitCount;
        }

        set {
            // Text is rewritten only when the count changes, so assigning the stored value again
            // does nothing.
            if (unitCount != value) {
                unitCount = value;
                CountText.Text = unitCount.ToString();
            }
        }
    }

    private void SetStars (DeployedUnits unit)
    {
        if (!_starsArrayInited) {
            _starsArray[0] = Star1;
            _starsArray[1] = Star2;
            _starsArray[2] = Star3;
            _starsArray[3] = Star4;
            _starsArray[4] = Star5;
            _starsArray[5] = Star6;

            _starsArrayInited = true;
        }

        for (int i = 0; i < _starsArray.Length; ++i) {
            _starsArray[i].Active = false;
        }

        // Energy entries keep all stars off.
        if (_energy) {
            return;
        }

        // One star is turned on per unit level, counting from the first.
        for (int i = 0; i < unit.UnitLevel; ++i) {
            _starsArray[i].Active = true;
        }
    }

    public override void Refresh (IScrollItemData data)
    {
        var unit = data as DeployedUnits;

        // Set first, because the UnitClass setter and SetStars below read it.
        _energy = unit.Energy;
        LayerName = unit.LayerName;

        UnitClass = unit.UnitClass;
        UnitCount = unit.UnitsCount;

        SetStars(unit);
    }
}
