/*
 * Maps string keys to object values, so readers must cast each value back.
 */
using System.Collections.Generic;


public class Parameters : Dictionary<string, object>
{
	public Parameters()
	{}
}
