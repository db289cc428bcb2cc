/*
 * Extends ScrollRect so content can be shifted by a delta while the base class's private
 * m_ContentStartPosition is shifted with it, using reflection.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Reflection;

namespace UnityEngine.UI
{
    [AddComponentMenu("UI/UIScroll Rect", 37)]
    [SelectionBase]
    [ExecuteInEditMode]
    [RequireComponent(typeof(RectTransform))]
    public class UIScrollRect : ScrollRect
    {
    	public FieldInfo m_ContentStartPositionField;

    	protected UIScrollRect()
        {
        	m_ContentStartPositionField = typeof(ScrollRect).GetFieldWsa("m_ContentStartPosition", BindingFlags.NonPublic | BindingFlags.Instance);
        }

    	public void UpdateContentAchoredPosition(Vector2 delta)
    	{
    		content.anchoredPosition += delta;
    		// Shifting the stored start too keeps an ongoing drag, which offsets from it, from
    		// pulling the content back.
    		m_ContentStartPositionField.SetValue(this, (Vector2)m_ContentStartPositionField.GetValue(this) + delta);
    	}
    }
}
