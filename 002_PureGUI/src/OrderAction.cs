/*
 * Sends "order" with a unit class id for an object and offers two readers. OrderCost returns the
 * first minerals, uranium or gold_ore change of the dry run as old minus new value, or null.
 * UnitsInQueue rebuilds from the object's map fields a list of unit class and count pairs, with
 * the unit in "out" first.
 */
using System.Collections.Generic;

public class OrderAction: ActionBase
{
	public OrderAction(int code, int state, int objId,int unitClassId) : base(code, state, objId, 0)
	{
		AddParameter("unit_class_id", unitClassId);		
	}

	public override string ActionName { get { return "order"; } }

    public CostValueType OrderCost
    {
        get
        {
            if (DryChanges != null)
            {
                foreach (ChangeValue change in DryChanges)
                {
                    if (change.Class == "user" && change.Object == "resources"
                        && (change.Name == ResourceType.minerals.ToString()
                        || change.Name == ResourceType.uranium.ToString()
                        || change.Name == ResourceType.gold_ore.ToString() ))
                    {
                        return new CostValueType(change.OldValue - change.Value,
                                                (ResourceType)System.Enum.Parse(typeof(ResourceType), change.Name));
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// One static list is reused for every call, so the next call clears and refills the list the
    /// caller already holds; copy it to keep it.
    /// </summary>
    private static List<KeyValuePair<int, int>> unitsInQueue = new List<KeyValuePair<int, int>>();
    
    public static List<KeyValuePair<int, int>> UnitsInQueue(int objId)
    {
        unitsInQueue.Clear();

		int a_start = ClassSingleton<LibModel>.get.Get("map", objId.ToString(), "a_start");
		int a_end = ClassSingleton<LibModel>.get.Get("map", objId.ToString(), "a_end");
		int at = ClassSingleton<LibModel>.get.Get("map", objId.ToString(), "at");
		int stopped = ClassSingleton<LibModel>.get.Get("map", objId.ToString(), "stopped");
		int line = ClassSingleton<LibModel>.get.Get("map", objId.ToString(), "line");

		// When both "at" and "stopped" are 0, or "line" is 0, the queue is empty.
		if (at == 0 && stopped == 0) return unitsInQueue;
		if (line == 0) return unitsInQueue;

		int current_unit = ClassSingleton<LibModel>.get.Get("map", objId.ToString(), "out");
        unitsInQueue.Add(new KeyValuePair<int, int>(current_unit, 1));
        
        if (a_start >= a_end) return unitsInQueue;

        for (int i = a_start; i < a_end; i++)
        {
			int unit_class_id = ClassSingleton<LibModel>.get.Get("map", objId.ToString(), "a_" + i.ToString());
			int unit_class_counter = ClassSingleton<LibModel>.get.Get("map", objId.ToString(), "a_" + i.ToString() + "counter");

			// Slots of the same class as "out" are merged into the first entry as counter plus
			// one, e.g. out 7 and a slot of class 7 with counter 2 give (7, 3); a later match
			// replaces that entry rather than adding to it.
			if (current_unit == unit_class_id)
			{
                unitsInQueue[0] = new KeyValuePair<int,int>(unit_class_id, unit_class_counter + 1);
				continue;
			}

            unitsInQueue.Add(new KeyValuePair<int, int>(unit_class_id, unit_class_counter));
		}
        return unitsInQueue;
    }
}
