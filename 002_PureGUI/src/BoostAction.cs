/*
 * Derives a boost's spice cost and duration by scanning DryChanges for the first entry matching a
 * given class, object and name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoostAction : ActionBase
{
	public int SpiceNeeded
	{
		get
		{
			if (DryChanges != null)
			{
				foreach (ChangeValue dryChange in DryChanges)
				{
					// Only the first user/resources/spice change counts: OldValue 100 and Value 70
					// give 30, and no match gives 0.
					if (dryChange.Class == "user" && dryChange.Object == "resources" && dryChange.Name == ResourceType.spice.ToString())
					{
						return dryChange.OldValue - dryChange.Value;
					}
				}
			}
			return 0;
		}
	}

	public CostValueType BoostCost
	{
		get
		{
			if (DryChanges != null)
			{
				foreach (ChangeValue dryChange in DryChanges)
				{
					if (dryChange.Class == "user" && dryChange.Object == "resources" && dryChange.Name == ResourceType.spice.ToString())
					{
						// Unlike SpiceNeeded, this subtracts from LibModel's current value rather
						// than the change's OldValue, and returns null when no spice change
						// exists.
						return new CostValueType(ClassSingleton<LibModel>.get.Get(dryChange.Class, dryChange.Object, dryChange.Name) - dryChange.Value, (ResourceType)Enum.Parse(typeof(ResourceType), dryChange.Name));
					}
				}
			}
			return null;
		}
	}

	public int BoostPeriod
	{
		get
		{
			if (DryChanges != null)
			{
				string text = DictionaryUtils.GetValueOrDefault(Parameters, "object_id", string.Empty).ToString();
				foreach (ChangeValue dryChange in DryChanges)
				{
					// Only the "boost_till" change on this action's object_id counts. boost_till
					// 5000 with At 3600 gives 1400. A gap of zero or less stops the search and
					// returns 0.
					if (dryChange.Class == "map" && dryChange.Object == text && dryChange.Name == "boost_till")
					{
						int num = dryChange.Value - At;
						if (num > 0)
						{
							return num;
						}
						break;
					}
				}
			}
			return 0;
		}
	}

	public BoostAction(int code, int state, int objId)
		: base(code, state, objId, 0)
	{
	}

	public override string ActionName
	{
		get
		{
			return "boost";
		}
	}
}
