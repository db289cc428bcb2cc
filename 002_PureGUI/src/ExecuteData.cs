/*
 * Pairs a method name with a dictionary of named parameter values, both set at construction.
 */
using System.Security.Cryptography;
using System.Collections.Generic;

public class ExecuteData
{
	public string MethodName;
	public Dictionary<string, object> Params;

	public ExecuteData(string method, Dictionary<string, object> params_)
	{
		MethodName = method;
		Params = params_;
	}
}
