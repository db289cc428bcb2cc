/*
 * Orders map objects by their At value, ascending, with equal values comparing as zero.
 */
using System.Collections.Generic;

internal class MapObjectsAtComparer : IComparer<MapObject>
{
	public int Compare(MapObject x, MapObject y)
	{
		if (x.At > y.At)
		{
			return 1;
		}
		if (x.At < y.At)
		{
			return -1;
		}
		return 0;
	}
}
