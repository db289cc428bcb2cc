/*
 * Moves this object by the pointer's x and y delta on each drag event, leaving z unchanged.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragHandler : MonoBehaviour, IDragHandler
{

    #region IDragHandler implementation

    public void OnDrag(PointerEventData eventData)
    {
        transform.position += new Vector3(eventData.delta.x, eventData.delta.y, 0);
    }

    #endregion
}
