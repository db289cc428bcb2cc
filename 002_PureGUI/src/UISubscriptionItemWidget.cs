/*
 * Shows one subscription offer. RefreshBase first runs the data's optional cost update. For an
 * active subscription it shows the days left and the claimed and total amounts from the model.
 * Otherwise it shows the price and the total reward. It then writes the description and picks the
 * icon, mapping some item codes to shared icon codes. Click sends ItemClick upward with the data.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UISubscriptionItemWidget : UIScrollItem
{
    private const string _clickHandelr = "ItemClick";
    public FxText title;
    public FxText description;
    public FxText price;
    public FxText daysLeftText;
    public FxText totalRedmin;
    public Image icon;

	private ShopItemDetails _data;

	/// <summary>
	/// Item codes found here load the mapped code's icon; other codes use their own.
	/// </summary>
	private readonly Dictionary<string, string> _map = new Dictionary<string, string>() {

			{ "1111136", "1111112"},
			{ "1111137", "1111112"},
			{ "1111138", "1111111"},
			{ "1111139", "1111111"},
			{ "1111140", "1111113"},
			{ "1111141", "1111113"},

			{ "1111143", "1111111"},
			{ "1111145", "1111111"},
			{ "1111148", "1111111"},
	};

	public override void RefreshBase(IScrollItemData data)
	{
		_data = data as ShopItemDetails;

        this.title.text = this._data.ItemName;

        // Lets the data refresh its own cost before any field is read.
        if (this._data.CostUpdate != null)
            this._data.CostUpdate(this._data);

		gameObject.name = _data.ItemName;

        this.daysLeftText.gameObject.SetActive(this._data.SubscriptionIsActive);
        this.price.gameObject.SetActive(!this._data.SubscriptionIsActive);
        if (this._data.SubscriptionIsActive) 
		{
			this.daysLeftText.text = L10N.Format(GlobalConstants.ShopStrings.SubscriptionIsActiveDaysLeft, _data.SubscriptionDaysLeft);
			this.totalRedmin.text = string.Format(GlobalConstants.DialogStrings.RedminsGotCurrentTotal, ClassSingleton<LibModel>.Get().ActiveSubscriptionRedminClaimed(), ClassSingleton<LibModel>.Get().ActiveSubscriptionRedminTotal());
		} else {

			// For example, 50 per day over 30 days gives a total of 1500.
			int totalRM = _data.SubscriptionEverydayReward * _data.SubscriptionDays;

			if (!_data.HasLocalizedCost) 
			{
				// The value is divided by 100, so 499 shows as "$4.99".
				price.text = string.Format("${0:N2}", _data.ItemCost.Value / 100f);	
			} else {
				price.text = _data.TextCost;
			}

			totalRedmin.text = L10N.GetPluralized(GlobalConstants.ShopStrings.SubscriptionTotalReward, totalRM.ToString());
		}
        
        this.SetupCountXDaysText();
        this.description.text = L10N.GetPluralized(GlobalConstants.ShopStrings.SubscriptionEverydayRewardText,
            this._data.SubscriptionEverydayReward.ToString(), this._data.SubscriptionDays.ToString()); 
		
		this.UpdateIcon();
    }

	public void Click()
	{
		// SendMessageUpwards calls ItemClick on this object and each of its ancestors.
		gameObject.SendMessageUpwards(_clickHandelr, _data);
	}

	private void UpdateIcon()
	{
		var key = _data.ItemCode.ToString();

		if (_map.ContainsKey(key)) {
			key = _map[key];
		}

		UIShopItem.SetImageFromAtlas(icon, _data, key);
	}

    private void SetupCountXDaysText()
    {
    }
}
