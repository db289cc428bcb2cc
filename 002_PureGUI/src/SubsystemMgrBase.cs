/*
 * Lazy singleton base: the instance getter creates T on first access, but it calls OnMgrCreated
 * only after Init has allowed it. Until then callers get an instance that has not been set up.
 * Init sets the flag and reads instance, which runs OnMgrCreated exactly once.
 */
using UnityEngine;

public class SubsystemMgrBase<T> where T : SubsystemMgrBase<T>, new() 
{
	public static bool Initialized = false;

	static private T _instance;
	static private bool _canBeInited = false;
	
	public static T instance
	{
		get
		{
			if (!SubsystemMgrBase<T>.Initialized)
			{
				if (SubsystemMgrBase<T>._instance == null)
				{
					SubsystemMgrBase<T>._instance = new T();
				}

				if (SubsystemMgrBase<T>._canBeInited)
				{
					SubsystemMgrBase<T>._instance.OnMgrCreated();
					SubsystemMgrBase<T>.Initialized = true;
				}
			}
			return SubsystemMgrBase<T>._instance;
		}
	}

	public static void Init()
	{
		SubsystemMgrBase<T>._canBeInited = true;
		SubsystemMgrBase<T>._instance = instance;
	}
	
	public virtual void OnMgrCreated()
	{
		
	}
}
