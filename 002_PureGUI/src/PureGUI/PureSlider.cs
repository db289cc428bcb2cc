/*
 * A horizontal slider widget whose value places a thumb child along the widget's width. Pressing
 * the thumb starts a per-frame coroutine that turns horizontal pointer travel into a clamped
 * value; release or click stops it and re-places the thumb. OnValueChanged fires only when the
 * value actually changes, from the setter or the drag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace PureGUI
{
	[AddComponentMenu("PureGUI/Slider")]
	[System.Serializable]
	public class PureSlider : PureWidget
	{
		public static string WidgetName = "Slider";

		public PureCallback OnValueChanged;

		[SerializeField]
		private PureWidget thumb;

		public PureWidget Thumb{
			get{
				return thumb;
			}
			set{
				if(value != thumb){
					thumb = value;
				}
			}
		}

		[SerializeField]
		private float value = -1f;

		public float Value{
			get{
				return value;
			}
			set{
				if(value != this.value){
					this.value = value;
					UpdateValue();
					if(OnValueChanged != null)
						OnValueChanged(this);
				}
			}
		}

		protected override void Start(){
			base.Start();
		}

		protected override void OnEnable(){
			base.OnEnable();
			if(Thumb != null){
				// These subscriptions are removed again in OnDisable, so re-enabling does not add
				// them twice.
				Thumb.Widget.Actived += this.StartHandle;
				Thumb.Widget.Released += this.StopHandle;
				Thumb.Widget.Clicked += this.StopHandle;
			}
		}

		protected override void OnDisable(){
			base.OnDisable();
			if(Thumb != null){
				Thumb.Widget.Actived -= this.StartHandle;
				Thumb.Widget.Released -= this.StopHandle;
				Thumb.Widget.Clicked -= this.StopHandle;
			}
		}

		protected override void Reset(){
			base.Reset();
			Transform.SizeMode = TransformSizeMode.Manual;
		}

		public void UpdateValue(){
			if(Thumb != null){
				// Maps 0..1 onto -Width/2..+Width/2: with Width 200, value 0.75 puts the thumb at
				// X 50.
				Thumb.Transform.X = - Transform.Width / 2f + value * Transform.Width;
				Thumb.Transform.UpdateTransform();
			}
		}

		private void StartHandle(object sender){
			if(gameObject.activeInHierarchy)
				this.StartCoroutine("UpdateRoutine");
		}

		private void StopHandle(object sender){
			this.StopCoroutine("UpdateRoutine");
			UpdateValue();
		}

		private IEnumerator UpdateRoutine(){
			TouchControl touch = MonoSingleton<TouchControl>.get;
			Vector3 lock_pos = touch.mousePosition;
			float valueLock = value;
			while(true){
				// The offset is measured from the press point and the value at press time, so with
				// Width 200, AspectDPI 1 and a 50-unit drag from 0.5 the value becomes 0.75.
				float offset = (touch.mousePosition.x - lock_pos.x) / Transform.Width;
				offset *= PureCamera.Instance.AspectDPI;
				float newValue = Mathf.Clamp01(valueLock + offset);
				if(newValue != value){
					value = newValue;
					UpdateValue();
					if(OnValueChanged != null)
						OnValueChanged(this);
				}
				yield return null;
			}
		}

	}
}
