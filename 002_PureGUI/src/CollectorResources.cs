/*
 * Holds a running total, a single value and the resource type they refer to, as settable
 * properties, with a ToString that prints all three for logging.
 */
using UnityEngine;

internal class CollectorResources
{
    public CollectorResources(int value_total, int val, ResourceType type)
    {
        this.ValueTotal = value_total;
        this.Val = val;
        this.Type = type;
    }

    public int ValueTotal { get; set; }

    public int Val { get; set; }

    public ResourceType Type { get; set; }
    public override string ToString()
    {
        return string.Format("[CollectorResources: ValueTotal={0}, Val={1}, Type={2}]", ValueTotal, Val, Type);
    }
    
}
