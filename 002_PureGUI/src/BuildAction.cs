/*
 * Build action whose resource cost is read back from DryChanges, with an option that turns every
 * Execute call into a dry run.
 */
using System;

public class BuildAction : ActionBase
{
	public const string BUILD_ACTION_NAME = "build";

	private bool _dryOnly;

	public CostValueType BuildCost
	{
		get
		{
			if (DryChanges != null)
			{
				foreach (ChangeValue dryChange in DryChanges)
				{
					// The first user resource change among minerals, uranium or gold_ore wins. The
					// cost is LibModel's current value minus the changed value, and null when
					// nothing matches.
					if (dryChange.Class == "user" && dryChange.Object == "resources" && (dryChange.Name == ResourceType.minerals.ToString() || dryChange.Name == ResourceType.uranium.ToString() || dryChange.Name == ResourceType.gold_ore.ToString()))
					{
						return new CostValueType(ClassSingleton<LibModel>.get.Get(dryChange.Class, dryChange.Object, dryChange.Name) - dryChange.Value, (ResourceType)Enum.Parse(typeof(ResourceType), dryChange.Name));
					}
				}
			}
			return null;
		}
	}

	public BuildAction(int code, int objId, int x, int y, int newId, int check_cc_lvl = 0, bool dryOnly = false, int factory_id = -1)
		: base(code, 0, objId, 0)
	{
		AddParameter("x", x);
		AddParameter("y", y);
		// factory_id and check_cc_lvl are sent only when positive, so their defaults leave them
		// out.
		if (factory_id > 0)
		{
			AddParameter("factory_id", factory_id);
		}
		if (check_cc_lvl > 0)
		{
			AddParameter("check_cc_lvl", check_cc_lvl);
		}
		AddParameter("new_id", newId);
		_dryOnly = dryOnly;
	}

	public override string Execute(bool dry = false, bool sendAndCommit = true, bool doNotLogGets = true, bool clearDryWorld = true)
	{
		// With dryOnly set, a caller passing dry=false still gets a dry run.
		if (_dryOnly)
		{
			dry = true;
		}
		return base.Execute(dry, sendAndCommit, doNotLogGets, clearDryWorld);
	}

	public override string ActionName
	{
		get
		{
			return "build";
		}
	}
}
