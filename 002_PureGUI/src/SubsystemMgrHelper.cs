/*
 * Initializes each subsystem manager in this fixed order. Each Init call creates the manager if
 * needed and runs its OnMgrCreated once. A manager first accessed before its Init returns an
 * instance whose setup has not run yet.
 */
using UnityEngine;

public class SubsystemMgrHelper
{
	
	public static void InitAllSubsystemMgrs ()
	{
		Debug.LogWarning("!!! InitAllSubsystemMgrs !!!");
		SubsystemMgrBase<BackPlateRenderMgr>.Init();
		SubsystemMgrBase<BoostGameObjectRenderMgr>.Init();
		SubsystemMgrBase<FreezeGameObjectRenderMgr>.Init();
		SubsystemMgrBase<GameObjectMaterialSwitchMgr>.Init();
		SubsystemMgrBase<GlobalMapViewMgr>.Init();
		SubsystemMgrBase<LostDeviceCheckerMgr>.Init();
		SubsystemMgrBase<SceneRenderMgr>.Init();
		SubsystemMgrBase<SelectRepairPlateRenderMgr>.Init();
		SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.Init();
		SubsystemMgrBase<WallRenderMgr>.Init();
		SubsystemMgrBase<UniversalDamageMgr>.Init();
		SubsystemMgrBase<UnitDeathEffectMgr>.Init();
	}
	
}
