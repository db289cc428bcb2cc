/*
 * A form component that survives scene loads and reports its lifecycle. Enabling or disabling it
 * raises the static opened and closed callbacks and notifies the camera's snapshot layer when one
 * exists. Destroying it fires the per-instance FormDestroyed callback.
 */
using UnityEngine;
using System;

namespace PureGUI
{
	[Serializable]
	[RequireComponent(typeof(PureWidget))]
	[AddComponentMenu("")]
	public class PureForm : PureComponent
	{
		#region Form delegates and callable objects with params
		public PureCallback FormDestroyed;
		
		/// <summary>
		/// Static, so one handler list is shared by every form; each handler receives the form that
		/// is being opened or closed.
		/// </summary>
		public static OnPureFormOpened OnFormOpened;
		
		public static OnPureFormClosed OnFormClosed;

		public string Name
		{
			get { return this.name; }
		}
		#endregion
		
		#region MonoBehaviour delegates
		
		private void Awake()
		{
			DontDestroyOnLoad( gameObject );
		}
		
		protected virtual void OnEnable()
		{
		    if( OnFormOpened != null )
		    {
		        OnFormOpened(this);
		    }
			if (PureCamera.IsSnapshotLayerInstantiated)
			{
				PureCamera.SnapshotLayer.NotifySnapshotOnOpenedForm(this);
			}
		}
		
		protected virtual void OnDisable()
		{
		    if( OnFormClosed != null )
		    {
		        OnFormClosed(this);
		    }
			if (PureCamera.IsSnapshotLayerInstantiated)
			{
				PureCamera.SnapshotLayer.NotifySnapshotOnCloseForm(this);
			}
		}
		
		protected void OnDestroy()
		{
			if( FormDestroyed != null )
				FormDestroyed( this );
		}
		#endregion
		
		/// <summary>
		/// Notifies the snapshot layer of the close itself, then switches the widget off.
		/// </summary>
		public void Close()
		{
			if (PureCamera.IsSnapshotLayerInstantiated)
			{
				PureCamera.SnapshotLayer.NotifySnapshotOnCloseForm(this);
			}
			Widget.Active = false;
		}
		
		public virtual void UpdateOnInitialize()
		{
		}
		
		public virtual void UpdateWidgets()
		{
		}
	}
}
