/*
 * Holds records of three strings and two integers, stored by string key in a dictionary type.
 */
using System.Collections.Generic;
class LogValue
{
	public string p1, p2, p3; 
	public int v0, v1;	
	public LogValue (){}
	/// <summary>
	/// With this constructor, v0 and v1 stay at their default of zero.
	/// </summary>
	public LogValue ( string p1,string p2, string p3 )
	{
		this.p1=p1; this.p2=p2; this.p3=p3;
	}
	public LogValue ( string p1,string p2, string p3, int v0, int v1 )
	{
		this.p1=p1; this.p2=p2; this.p3=p3;
		this.v0=v0; this.v1=v1;
	}
}

class TLog:Dictionary<string,LogValue>
{
	
}
