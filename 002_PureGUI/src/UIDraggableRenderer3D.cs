/*
 * Lets the user turn the shown 3D model by dragging. A drag start disables the rotator, each drag
 * step turns it about Y by minus the pointer's horizontal movement, and the drag end enables it
 * again. All three steps are skipped when the config disables rotation by drag, and a missing
 * config allows it.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIDraggableRenderer3D : UIRenderer3D, IEventSystemHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
	// Methods
	public void OnBeginDrag(PointerEventData eventData)
	{
		if (!(this.config != null && this.config.disableRotationByDrag)) 
		{
			if (this.rotator != null)
			{
				this.rotator.enabled = false;
				this.rotatorDisabled = true;
			}
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (!(this.config != null && this.config.disableRotationByDrag)) 
		{
			if (this.rotator != null)
			{
				this.rotator.RotateY(-eventData.delta.x);
			}
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (!(this.config != null && this.config.disableRotationByDrag)) 
		{
			if (this.rotator != null)
			{
				this.rotator.enabled = true;
				this.rotatorDisabled = false;
			}
		}
	}
}
