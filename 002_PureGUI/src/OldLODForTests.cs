/*
 * Each frame, reports a value to PerformanceMonitor based on the camera's height percent: 30 below
 * lod0 and 10 for any other height.
 */
using UnityEngine;

public class OldLODForTests : MonoBehaviour {

	public float lod0 = 0.5f;
	public float lod1 = 0.85f;
	public float lod2 = 0.95f;
	
	void Awake () 
	{
		// Creates the JobManager and GameCamera singletons before the first LOD update reads
		// GameCamera.
		JobManager.Create();
		GameCamera.Create();
		
		UpdateLODLevel();
	}
	
	void Update()
	{
		UpdateLODLevel();
	}
	
	void UpdateLODLevel()
	{
		if( GameCamera.isInstantinated )
		{
			float heightPercent = GameCamera.get.heightControl.HeightPercent;
			if(heightPercent < lod0)
			{
				PerformanceMonitor.get.UpdateStatus(30.0f);				
			}
			else if(heightPercent < lod1)
			{
				PerformanceMonitor.get.UpdateStatus(10.0f);
			}
			else
			{
				PerformanceMonitor.get.UpdateStatus(10.0f);
			}
		}

	}
}
