/*
 * General-purpose delegates, one per argument list, taking from no arguments up to three.
 */
using System.Collections.Generic;

// The game's callback delegates, each with the arguments its callers pass.
public delegate void Callback();
public delegate void CallbackS(string s);
public delegate void CallbackI(int i);
public delegate void CallbackB(bool b);
public delegate void CallbackL(long l);
public delegate void CallbackSS(string s1, string s2);
public delegate void CallbackSB(string s, bool b);
public delegate void CallbackObject(object obj);
/// <summary>
/// The only three-argument delegate here, which takes an object, an int value, then a long time.
/// </summary>
public delegate void CallbackObjectIntLong(object obj, int val, long time);
public delegate void CallbackDict(Dictionary<string, object> dict);
public delegate void CallbackStrDict(string s, Dictionary<string, object> dict);
