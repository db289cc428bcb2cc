using System;

/// <summary>
/// fire() raises an event only when it has handlers.
/// </summary>
public static class EventExtensions
{
	public static void fire(this Action action)
	{
		if (action != null)
			action();
	}

	public static void fire<T>(this Action<T> action, T arg)
	{
		if (action != null)
			action(arg);
	}

	public static void fire<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
	{
		if (action != null)
			action(arg1, arg2, arg3);
	}
}
