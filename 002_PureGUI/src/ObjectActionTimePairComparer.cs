/*
 * Orders pairs by At ascending, then by Id to break ties between equal times.
 */
using System.Collections.Generic;

internal class ObjectActionTimePairComparer : IComparer<ObjectActionTimePair>
{
	public int Compare(ObjectActionTimePair x, ObjectActionTimePair y)
	{
		if (x.At > y.At)
		{
			return 1;
		}
		if (x.At < y.At)
		{
			return -1;
		}
		if (x.Id > y.Id)
		{
			return 1;
		}
		if (x.Id < y.Id)
		{
			return -1;
		}
		return 0;
	}
}
