/*
 * Draws debug markers at touch points. A coroutine, started in OnEnable and stopped in OnDisable
 * by name, first creates copies of two template widgets under this form. On every frame it then
 * moves those copies. In the editor, the left mouse button drives marker 0; on devices, the first
 * two touches drive markers 0 and 1. Screen pixels are converted to coordinates centred on the
 * screen and scaled by AspectDPI.
 */
using System.Collections;
using PureGUI;
using UnityEngine;

public class FormDebugTouchControl : PureForm {
	public PureWidget Touch0Widget;
	public PureWidget Touch1Widget;

	private PureWidget touch0;
	private PureWidget touch1;

	public FormDebugTouchControl() : base() {
	}

	protected override void OnEnable() {
		// Started by name so that StopCoroutine with the same string can stop it.
		base.StartCoroutine("UpdateTouches");
	}
	protected override void OnDisable() {
		base.StopCoroutine("UpdateTouches");
	}

	private IEnumerator UpdateTouches() {
		// The null checks let a re-enabled form reuse the markers it created earlier.
		if(touch0 == null) {
			touch0 = (Instantiate(Touch0Widget) as PureWidget);
			touch0.transform.parent = transform;
			touch0.Active = false;
		}

		if(touch1 == null) {
			touch1 = (Instantiate(Touch1Widget) as PureWidget);
			touch1.transform.parent = transform;
			touch1.Active = false;
		}

		while(true) {
			if(Application.isEditor) {
			if(Input.GetMouseButton(0)) {
				touch0.Active = true;
				Vector3 v = touch0.transform.position;
				// Screen.width / 2 is integer division. With width 1024 and mouse x 612, the
				// offset is 100, which is then multiplied by AspectDPI.
				v.x = (Input.mousePosition.x - (Screen.width / 2)) * PureCamera.Instance.AspectDPI;
				v.y = (Input.mousePosition.y - (Screen.height / 2)) * PureCamera.Instance.AspectDPI;
				touch0.transform.position = v;
			} else if(touch0.Active) {
				touch0.Active = false;
			}
			} else {
			if(Input.touchCount > 0) {
				touch0.Active = true;
				Vector3 v = touch0.transform.position;
				v.x = (Input.touches[0].position.x - (Screen.width / 2)) * PureCamera.Instance.AspectDPI;
				v.y = (Input.touches[0].position.y - (Screen.height / 2)) * PureCamera.Instance.AspectDPI;
				touch0.transform.position = v;
			} else if(touch0.Active) {
				touch0.Active = false;
				}

				if(Input.touchCount > 1) {
					touch1.Active = true;
					Vector3 v = touch1.transform.position;
					v.x = (Input.touches[1].position.x - (Screen.width / 2)) * PureCamera.Instance.AspectDPI;
					v.y = (Input.touches[1].position.y - (Screen.height / 2)) * PureCamera.Instance.AspectDPI;
					touch1.transform.position = v;
				} else if(touch1.Active) {
					touch1.Active = false;
				}
			}
			// Yields once per frame, so markers follow input each frame until the coroutine is
			// stopped.
			yield return null;
		}
	}
}
