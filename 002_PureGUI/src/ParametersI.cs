/*
 * Maps string keys to integer values, so reads need no casting.
 */
using System.Collections.Generic;


public class ParametersI : Dictionary<string, int>
{
	public ParametersI()
	{}
}
