/*
 * Displays one statue entry in a scroll list: its name, crystal cost, upgrade time, lock state and
 * a spinning 3D model shown under IconRoot. Refresh drives the fill. It hides the previous model
 * if that model still hangs under IconRoot, stores the new data, then sets the texts, cost icon,
 * timer and model in turn. Update keeps the stored model turning every frame while the item has
 * data, at the speed read from the 3D renderer layer in Start.
 */
using UnityEngine;
using PureGUI;

public class StatueWidget : PureScrollItem
{
    public PureLORLEBEXLabelWidget ItemNameText;
    public PureLORLEBEXLabelWidget ItemCostText;

    public PureSprite CostCrystallIconSmall;
    public PureSprite CostCrystallIconMiddle;
    public PureSprite CostCrystallIconBig;
    public PureSprite CostCrystallIconBoost;

    public PureLORLEBEXLabelWidget UpgradeTimeText;
    public PureSprite UpgradeTimeIcon;

    public PureWidget LockedGroup;
    public PureLORLEBEXLabelWidget LockedTextBlue;
    public PureLORLEBEXLabelWidget LockedTextWhite;
    
    public PureWidget CostGroup;
    public PureWidget TimerGroup;

    public exSpriteFontStyle AvailableCrystallsCounterFontStyle;
    public exSpriteFontStyle UnavailableCrystallsCounterFontStyle;

	public GameObject IconRoot;

    float _iconTurnSpeed;
    public int CostIconFromTextOffset;
    public int UpgradeTimeIconFromTextOffset;
    /// <summary>
    /// Cached from IconRoot's first local position, so each refresh starts from it rather than
    /// stacking OffsetY or the locked z flip onto an already shifted position.
    /// </summary>
    float? _iconRootY;
    float? _iconRootZ;
    StatueItemData _data;
    
    public float defaultIconSize = 100f;
    public float iconXAngle = 45f;
    
    protected override void Start()
    {
        base.Start();
        _iconTurnSpeed = PureCamera.Renderer3DLayer.ObjectRotationSpeed;
    }

    void Update()
    {
        if (ScrollItemData != null)
        {
            UpdateItemRotation(_data);
        }
    }
    
    /// <summary>
    /// Expects a StatueItemData; the as cast yields null for anything else, and the first member
    /// access then throws.
    /// </summary>
    public override void Refresh(IScrollItemData item)
    {
        StatueItemData data = item as StatueItemData;
        HideLast3DModel();
        _data = data;
        ItemNameText.Text = data.ItemName;
        SetupLockedGroup(data);
        SetupCost(data);
        SetupUpgradeTime(data);
        UpdateIcon(data);
    }
	
    void SetupLockedGroup(StatueItemData data)
    {
        LockedGroup.Active = data.Locked;
        LockedTextBlue.Text = data.LockedTextBlue;
        LockedTextWhite.Text = data.LockedTextWhite;
    } 

    /// <summary>
    /// Hides the old model only while it is still parented to this IconRoot; a model whose parent
    /// has changed is left alone.
    /// </summary>
    void HideLast3DModel()
    {
        if (_data != null && _data.ItemObject != null && IconRoot.transform == _data.ItemObject.transform.parent)
        {
            _data.ItemObject.SetActive(false);
        }
    }

    void SetupUpgradeTime(StatueItemData data)
    {
        TimerGroup.Active = !data.Locked;
        if (!data.Locked)
        {
            string time = FormUtility.FormatSecondsWithoutZeros(data.BuildTime);
            // An empty formatted time shows NoneText instead.
            UpgradeTimeText.Text = time == string.Empty ? GlobalConstants.ShopStrings.NoneText : time;
            FormUtility.SetPositionForTextWithIcon(UpgradeTimeIcon, UpgradeTimeText, UpgradeTimeIconFromTextOffset,0, true);    
        }
    }

	void UpdateIcon(StatueItemData data)
	{
        if (_iconRootY == null)
            _iconRootY = IconRoot.transform.localPosition.y;
        if (_iconRootZ == null)
            _iconRootZ = IconRoot.transform.localPosition.z;
        // Resets x to 0 and y and z to the cached values before the per-model offsets are applied.
        IconRoot.transform.localPosition = new Vector3(0, _iconRootY.Value, _iconRootZ.Value);
        // The loaded object, possibly null, is stored on the data so Update, HideLast3DModel and
        // the next refresh can reach it.
        data.ItemObject = MonoSingleton<ShopItemIconCollection>.get.Load(data.ItemCode.ToString(), ShopCategory.Army, "1");
        if (data.ItemObject != null)
        {
            PureRendererConfig config = data.ItemObject.GetComponent<PureRendererConfig>();
            
            data.ItemObject.transform.parent = IconRoot.transform;
            
            data.ItemObject.transform.localPosition = Vector3.zero;
            
			// Scale comes from the model's IconSize when it is positive, otherwise from
			// defaultIconSize, which is 100 by default.
			data.ItemObject.transform.localScale = Vector3.one * (config != null && config.IconSize > 0 ? config.IconSize : defaultIconSize);
            ObjectLayer.SetLayerMask(data.ItemObject, gameObject.layer, true);
            data.ItemObject.SetActive(true);

		
			data.ItemObject.name = string.Format("{0}", data.ItemCode);

            // Vector3.left times the angle tilts the root by -iconXAngle about X, which is -45
            // degrees with the default.
            IconRoot.transform.localEulerAngles = Vector3.left * iconXAngle;
            UpdateItemRotation(data);
            Vector3 pos = IconRoot.transform.localPosition;
            
            IconRoot.transform.localPosition =
                new Vector3(pos.x, pos.y + (config != null ? config.OffsetY : 0), pos.z);

            // Locked items keep the Y offset but mirror Z, so a cached z of 5 becomes -5.
            if (data.Locked)
            {
                IconRoot.transform.localPosition =
                    new Vector3(pos.x, pos.y + (config != null ? config.OffsetY : 0), -pos.z);
            }
        }
    }

    /// <summary>
    /// The angle depends only on real time, not on frame delta. At 370 seconds and a speed of 30 it
    /// is (370 % 360) * 30 = 300 degrees.
    /// </summary>
    void UpdateItemRotation(StatueItemData data)
    {

        if (data != null && data.ItemObject != null)
        {
            float angle = data.ItemObject.transform.localEulerAngles.y;

            float totalAngle = Time.realtimeSinceStartup % 360;
            angle = totalAngle * _iconTurnSpeed;
            data.ItemObject.transform.localEulerAngles = new Vector3(0, angle, 0);
        }
    }

    /// <summary>
    /// Does nothing for a null or empty id, and leaves the sprite unchanged when the atlas lookup
    /// fails.
    /// </summary>
    void SetupImage(string image_id, exSprite target)
	{
        if (string.IsNullOrEmpty(image_id)) return;
        exAtlas atlas;
        int index;
        if (MonoSingleton<App>.get.AtlasesList.FindSpriteAtlasAndSpriteIndexInAtlas(image_id, out atlas, out index))
        {
            target.SetSprite(atlas, index);
        }
	}
    void SetupCost(StatueItemData data)
    {
        ItemCostText.Text = PureTextHelper.ToDigitNumber(data.Cost.Cost);
        // Locked items use the unavailable font style.
        ItemCostText.FontStyle = data.Locked ? UnavailableCrystallsCounterFontStyle : AvailableCrystallsCounterFontStyle;
        PureSprite sprite;
        GetSpriteForCrystallType(data.Cost.Type, out sprite);
        FormUtility.SetupImageToCrystalIcon(data.Cost.Type, sprite);
        FormUtility.SetPositionForTextWithIcon(sprite, ItemCostText, CostIconFromTextOffset, 0);
    }

    /// <summary>
    /// Deactivates all four size icons, then activates only the one FormUtility picks for the type.
    /// If it returns null, the big icon is used instead.
    /// </summary>
    void GetSpriteForCrystallType(CrystalType type, out PureSprite sprite)
    {
        CostCrystallIconSmall.Active = false;
        CostCrystallIconMiddle.Active = false;
        CostCrystallIconBig.Active = false;
        CostCrystallIconBoost.Active = false;
        PureSprite result = FormUtility.ChooseCrystalObject<PureSprite>(type, CostCrystallIconSmall, CostCrystallIconMiddle, CostCrystallIconBig, CostCrystallIconBoost);
        if (result != null)
        {
            result.Active = true;
            sprite = result;
        }
        else
        {
            CostCrystallIconBig.Active = true;
            sprite = CostCrystallIconBig;
        }
    }
}
