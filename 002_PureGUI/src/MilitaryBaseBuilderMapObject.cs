/*
 * Builder-mode military base that keeps a list of stationed units and turns their game objects on
 * and off with the visibility of its own renderer. It colours its lights from the linked factory
 * and shows a hint bubble when full or when a repair is possible. It also computes the grid cells
 * it covers, from its own size or a SpaceportHeight component, and adjusts rally and bubble
 * positions. The visibility handler is attached in GameObjectChanged and detached in
 * BeforeGameObjectChanged and Clear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MilitaryBaseBuilderMapObject : BuilderMapObject
{
	/// <summary>
	/// Units whose game objects follow this base's visibility; Clear re-enables them before
	/// emptying the list.
	/// </summary>
	public List<MapObject> Units = new List<MapObject>();

	public FactoryBuilderMapObject Factory;

	/// <summary>
	/// Once true, CheckRepairActionAvailability returns the cached _repairAvailable; setting it
	/// false forces a new check.
	/// </summary>
	public bool RepairActionChecked;

	private bool _repairAvailable;

	protected override void GameObjectChanged()
	{
		if (this.GameObject != null)
		{
			RendererVisibilityObserver componentInChildren = this.GameObject.GetComponentInChildren<RendererVisibilityObserver>();
			if (componentInChildren != null)
			{
				componentInChildren.VisibleChanged += new CallbackB(this.VisibilityChangedHanler);
			}
		}
		base.GameObjectChanged();
		this.SetLights();
	}

	public void SetLights()
	{
		if (this.GameObject != null && this.Factory != null)
		{
			SpacePortViewController component = this.GameObject.GetComponent<SpacePortViewController>();
			if (component != null)
			{
				component.LightColor = this.Factory.GetIndicatorColor();
			}
		}
	}

	protected override void BeforeGameObjectChanged()
	{
		if (this.GameObject != null)
		{
			RendererVisibilityObserver componentInChildren = this.GameObject.GetComponentInChildren<RendererVisibilityObserver>();
			if (componentInChildren != null)
			{
				componentInChildren.VisibleChanged -= new CallbackB(this.VisibilityChangedHanler);
			}
		}
	}

	public void VisibilityChangedHanler(bool visible)
	{
		if (visible)
		{
			this.EnableUnits();
		}
		else
		{
			this.DisableUnits();
		}
	}

	public override MapObjectType GetObjectType()
	{
		return MapObjectType.MilitaryBase;
	}

	public void DisableUnits()
	{
		this.ChangeEnabledUnits(false);
	}

	public void EnableUnits()
	{
		this.ChangeEnabledUnits(true);
	}

	private void ChangeEnabledUnits(bool enabled)
	{
		using (List<MapObject>.Enumerator enumerator = this.Units.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				MapObject current = enumerator.Current;
				if (current.GameObject != null)
				{
					current.GameObject.SetActive(enabled);
				}
			}
		}
	}

	public override void Clear()
	{
		// Detaches the handler and re-enables every unit before the list is emptied, so no unit is
		// left inactive.
		this.BeforeGameObjectChanged();
		this.EnableUnits();
		this.Units.Clear();
		base.Clear();
	}

	public override void UpdateHintBubble()
	{
		// A bubble shows for class 60100 when Full and for class 60200 when a repair is available;
		// every other case falls through to returning an existing bubble to the pool.
		if (this.Full() && this.ClassId == 60100 || (this.CheckRepairActionAvailability() && this.ClassId == 60200))
		{
			if (!this.Selected && base.ObjStateIsNormal() && MonoSingleton<App>.get.AppState == AppState.Builder && this.ObjectTransform != null)
			{
				// If no bubble could be set up, any existing bubble is left untouched.
				if (!base.RequestAndSetupHintBubble())
				{
					return;
				}
				HintBubble component = this._hintBubble.GetComponent<HintBubble>();
				if (this.ClassId == 60200)
				{
					component.UpdateHint(GlobalConstants.BubblesStrings.Repair, "repair");
				}
				else
				{
					component.UpdateHint(GlobalConstants.BubblesStrings.Full, string.Empty);
				}
				return;
			}
		}
		if (this._hintBubble != null)
		{
			base.ReturnHintBubbleToPool();
		}
	}

	private bool CheckRepairActionAvailability()
	{
		if (this.RepairActionChecked)
		{
			return this._repairAvailable;
		}
		if (this.ClassId != 60200)
		{
			return false;
		}
		RepairAction repairAction = new RepairAction(this.Code, this.State, this.ObjectId, (int)DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "UpgradeTo", 0));
		string text = repairAction.Execute(true, true, true, true);
		string x = repairAction.ErrorCode(repairAction.GetFirstError());
		// Repair counts as available when Execute returns null or empty text, or when the first
		// error code is neither of the two listed messages.
		if (string.IsNullOrEmpty(text) || (x != "limit has been reached" && x != string.Format("Action {0} is not allowed now", repairAction.ActionName)))
		{
			this._repairAvailable = true;
		}
		else
		{
			this._repairAvailable = false;
		}
		this.RepairActionChecked = true;
		return this._repairAvailable;
	}

	private bool Full()
	{
		// Reads the factory's unit total and limit from LibModel; a total at or above the limit
		// counts as full.
		int num = ClassSingleton<LibModel>.get.Get("map", this.ObjectId.ToString(), "factory_id");
		int num2 = ClassSingleton<LibModel>.get.Get("map", num.ToString(), "limit");
		int num3 = ClassSingleton<LibModel>.get.Get("factory_units", num.ToString(), "total");
		return num3 >= num2;
	}

	public void UpdateAllUnitsCoords()
	{
		if (this.Units == null)
		{
			return;
		}
		for (int i = 0; i < this.Units.Count; i++)
		{
			Unit unit = this.Units[i] as Unit;
			if (unit == null)
			{
				continue;
			}
			unit.UpdateMilitaryBaseCoords();
		}
	}

	protected override void OnSelectedChanged()
	{
		if (this.Selected)
		{
			SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.StartHiglightSelectForObject(this.GameObject);
		}
		else
		{
			SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.StopHiglightSelectForObject(this.GameObject);
		}
	}

	public override void ReleaseGameObject(bool immediate = true)
	{
		SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.StopHiglightSelectForObject(this.GameObject);
		base.ReleaseGameObject(immediate);
	}

	public List<Int2> GetMilitaryBaseCoords(bool checkExcluded = true)
	{
		List<Int2> list = new List<Int2>();
		List<Int2> list2 = new List<Int2>();
		int num = this.Height;
		int num2 = this.Width;
		int num3 = 0;
		int num4 = 0;
		if (this.GameObject != null)
		{
			SpaceportHeight component = this.GameObject.GetComponent<SpaceportHeight>();
			if (component != null)
			{
				num = component.Height;
				num3 = component.OffsetY;
				num2 = component.Width;
				num4 = component.OffsetX;
				// Excluded cells get the same offsets and Position as the footprint cells, so they
				// match entries in the list built below.
				if (component.Excluded != null && checkExcluded)
				{
					for (int i = 0; i < component.Excluded.Length; i++)
					{
						list2.Add(new Int2((int)component.Excluded[i].x + num4 + this.Position.x, (int)component.Excluded[i].y + num3 + this.Position.y, true));
					}
				}
			}
		}
		// The footprint is centred on Position: width 3 gives num5 = 1 and num7 = 1, so x offsets
		// -1..1; width 4 gives offsets -2..1, so even sizes reach one cell further on the negative
		// side.
		int num5 = num2 / 2;
		int num6 = num / 2;
		int num7 = num2 % 2;
		int num8 = num % 2;
		for (int j = -num5; j < num5 + num7; j++)
		{
			for (int k = -num6; k < num6 + num8; k++)
			{
				list.Add(new Int2(this.Position.x + j + num4, this.Position.y + k + num3, true));
			}
		}
		for (int l = 0; l < list2.Count; l++)
		{
			// Removes only the first equal entry for each excluded cell.
			list.Remove(list2[l]);
		}
		return list;
	}

	protected override Vector3 GetUpgradeBubblePosition()
	{
		float num = (float)this.Width;
		Vector3 fixedPosition = MapObject.GetFixedPosition(this.Position, this.Width, this.Height);
		// Shifts x by half the width minus half a cell; y is set to a fixed height.
		fixedPosition.x += (float)num / 2f - 0.5f;
		fixedPosition.y = MilitaryBaseBuilderMapObject.UPGRADE_BUBBLE_HEIGHT;
		fixedPosition.z += this.BubbleOffset.z;
		return fixedPosition;
	}

	public override Int2 UpdateRallyPosition(Int2 rallyPosition, bool setWithinWalkableBorders)
	{
		// For Height 5 and Width 5, y shifts by 2 + 1 - 3 = 0 and x by 2 + 1 = 3.
		rallyPosition.y -= this.Height / 2 + this.Height % 2 - 3;
		rallyPosition.x += this.Width / 2 + this.Width % 2;
		return rallyPosition;
	}
}
