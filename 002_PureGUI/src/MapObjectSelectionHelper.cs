/*
 * Lazily created singleton that keeps at most one selection plate and reuses it. CreateSelection
 * takes the plate from the object pool on first use or after Clear. Otherwise it cancels any
 * pending free job, moves the existing plate and resizes it. FreeSelection starts a job that can
 * fade the plate out and then calls Clear, which returns the plate to the pool. Calling
 * CreateSelection before that job ends keeps the plate alive, and the fade uses the last color
 * set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapObjectSelectionHelper
{
	/// <summary>
	/// Fade duration in seconds, counted down with Time.deltaTime.
	/// </summary>
	const float SELECTION_FADEOUT_TIME = 0.5f;
	
	static MapObjectSelectionHelper _instance = null;
	SelectionData _selectionData = null;
	Job _freeSelectionJob = null;
	bool _isRedNow = false;
	/// <summary>
	/// When true, plates glide through MoveTo and fade out when freed; when false, they jump into
	/// place and are released without a fade.
	/// </summary>
	bool _moveSelections = false;
	
	private MapObjectSelectionHelper()	{}
	
	public static MapObjectSelectionHelper Instance { 
		get {
			if (_instance == null) {
				_instance = new MapObjectSelectionHelper();
			}
			
			return _instance;
		}
	}

	public SelectionData CreateSelection(Vector3 position, SelectionWidthHeight selectionWH, 
	                                     int width, int height, int objectCode = 0, int classID = 0) {
		if (selectionWH != null) {
			// The offset applies both when spawning a plate and when moving one.
			position = position + selectionWH.Offset;
		}
		
		// A new plate is also spawned when the stored data exists but its GameObject has already
		// been released.
		if (_selectionData == null || _selectionData.Selection == null) {
			string currentPlaneCode = "999992";
			string currentPlaneAssetVersion = "1";
			
			GameObject newSelection = ObjectsPool.instance.request_obj_instance(currentPlaneCode, currentPlaneAssetVersion, position,
       		                                               										Quaternion.identity, ObjectPrefabType.Bubble);
			
       		_selectionData = new SelectionData(newSelection, currentPlaneCode, currentPlaneAssetVersion);
		}
		else {
			// Cancelling the pending free here stops an earlier fade-out from clearing the plate
			// that is about to be reused.
			JobHelper.kill_job(_freeSelectionJob);
			_freeSelectionJob = null;
			
			if (_moveSelections) {
				_selectionData.MoveTo(position);
			}
			else {
				_selectionData.Selection.transform.position = position;
			}
		}
		
		if(_selectionData != null) {
			if (selectionWH != null) {
				// Sizes from SelectionWidthHeight are applied without the scale multiplier, while
				// explicit width and height use it.
				_selectionData.UpdateSelection(selectionWH.Width, selectionWH.Height, objectCode, classID, false);
			}
			else {
				_selectionData.UpdateSelection(width, height, objectCode, classID);
			}
		}
		
		return _selectionData;
	}
	
	public void SetupColorForSelectionGridPrefab(SelectionData selection, bool red) {
		// The color is stored even when selection is null, so a later fade starts from the latest
		// color.
		_isRedNow = red;
		if (selection == null || selection.ViewController == null) {
			return;
		}
		
		selection.ViewController.SetupColorForSelectionGridPrefab(red, 1f);
	}
	
	public void FreeSelection(SelectionData selection) {
		// Only one free job runs at a time, so repeated calls during a fade are ignored.
		if (selection == null || selection.Selection == null || JobHelper.is_running(_freeSelectionJob)) {
			return;
		}
		
		_freeSelectionJob = new Job(FreeSelectionRoutine(selection));	
	}
	
	IEnumerator FreeSelectionRoutine(SelectionData selection) {
		if (_moveSelections) {
			SelectionPlateViewController plateView = selection.ViewController;
			
			if (plateView == null) {
				yield break;
			}
			
			float currentFadeTime = SELECTION_FADEOUT_TIME;
			while (currentFadeTime > 0f) {
				currentFadeTime -= Time.deltaTime;
				// Alpha falls from 1 toward 0: with a 0.5 s fade and a 0.1 s frame, the first step
				// leaves 0.4 s and gives alpha 0.8.
				plateView.SetupColorForSelectionGridPrefab(_isRedNow, currentFadeTime / SELECTION_FADEOUT_TIME);
				yield return null;
			}
		}
		
		// Reached after the fade, or straight away when gliding is off, and returns the plate to
		// the pool.
		Clear();
		yield return null;
	}
	
	public void Clear() {
		JobHelper.kill_job(_freeSelectionJob);
		_freeSelectionJob = null;

		if (_selectionData != null) {
			_selectionData.Clear();
		}
		
		_selectionData = null;
	}

	private void ClearListOfJobs(List<Job> jobs)
	{
		for (int i = 0; i < jobs.Count; i++)
		{
			JobHelper.kill_job(jobs[i]);
		}
		
		jobs.Clear();
	}
}
