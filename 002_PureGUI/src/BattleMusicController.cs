/*
 * Singleton with battle-music entry points; every method body here is empty, so calls do nothing.
 */
using UnityEngine;

public class BattleMusicController : MonoSingleton<BattleMusicController>
{
	public void Play()
	{
	}

	public void Stop()
	{
	}

	public void ControlDebugPanel(bool active)
	{
	}

	public void UnitMoved()
	{
	}

	public void BuildingDestroyed()
	{
	}

	public void UnitDestroyed(int code)
	{
	}
}
