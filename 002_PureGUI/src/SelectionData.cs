/*
 * Wraps a pooled selection plate GameObject together with its view controller, pool code and asset
 * version, and the size and object it marks. UpdateSelection stores these values and then asks the
 * view to rescale from this object. MoveTo glides the plate toward a target over several frames
 * using one job. Clear returns the plate to the pool, stops any movement and nulls both
 * references.
 */
using UnityEngine;
using System.Collections;

public class SelectionData {
	/// <summary>
	/// Stopping distance applied separately to x and z; y is not compared.
	/// </summary>
	const float MOVE_EPSILON = 0.0001f;
	Vector3 _destination = Vector2.zero;
	Job _movingJob = null;
	
	public SelectionData(GameObject selection, string code, string assetVersion) {
		Selection = selection;
		if (selection != null) {
			ViewController = selection.GetComponent<SelectionPlateViewController>();
		}
		
		Code = code;
		AssetVersion = assetVersion;
	}
	
	public GameObject Selection { get; private set; }
	public SelectionPlateViewController ViewController { get; private set; }
	public string Code { get; private set; }
	public string AssetVersion { get; private set; }
	public int SelectedObjCode { get; private set; }
	public int SelectedObjClassID { get; private set; }
	public bool UseScaleMul { get; private set; }
	public Vector2 Dimension { get; private set; }
	
	public void UpdateSelection(float in_width, float in_height, int in_objectCode, int in_classID, bool useScaleMultiplyer = true) {
		Dimension = new Vector2(in_width, in_height);
		SelectedObjCode = in_objectCode;
		SelectedObjClassID = in_classID;
		UseScaleMul = useScaleMultiplyer;
		
		if (ViewController != null) {
			ViewController.SetupGridSelectionScale(this);
		}
	}

	public void MoveTo(Vector3 destination) {
		_destination = destination;
		// A running glide reads _destination on every frame, so changing it redirects the plate
		// without starting a new job.
		if (JobHelper.is_running(_movingJob)) {
			return;
        }

		_movingJob = new Job(SelectionMovingRoutine());
	}

    public void MoveImmediate(Vector3 destination)
    {
        // The glide is stopped first so that it cannot pull the plate away from this position.
        KillMoveJob();
        if (Selection != null)
        {
            Selection.transform.position = destination;
        }
    }

	System.Collections.IEnumerator SelectionMovingRoutine() {
		while (Selection != null && Selection.transform.position != _destination) {
			Vector3 currentMapPosition = Selection.transform.position;
			
			if (Mathf.Abs(currentMapPosition.x - _destination.x) < MOVE_EPSILON && Mathf.Abs(Selection.transform.position.z - _destination.z) < MOVE_EPSILON) {
				break;
			}
			
			// Each frame covers smoothDeltaTime/0.1 of the remaining gap: at 0.02 s that is 20%,
			// so a gap of 1 shrinks to 0.8, then 0.64, until x and z both fall within the epsilon.
			Selection.transform.position = Vector3.Lerp(Selection.transform.position, _destination, Time.smoothDeltaTime / 0.1f);
			yield return null;
		}
	}
	
	internal void Clear() {
		if (Selection != null) {
			// The code and asset version are passed along with the object when it goes back to the
			// pool.
			ObjectsPool.instance.disable_obj(Selection, Code, AssetVersion, ObjectPrefabType.Bubble, false);
		}
		
		KillMoveJob();
		Selection = null;
		ViewController = null;
	}
	
	private void KillMoveJob() {
		JobHelper.kill_job(_movingJob);
		_movingJob = null;
	}
}
