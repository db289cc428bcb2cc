/*
 * Keeps a set of registered bubble elements scaled by their distance from the game camera and
 * ordered among their siblings. On its first call, UpdateBubbleTransform caches the camera. Each
 * later call recomputes distances and scales, sorts the bubbles by their own comparison, then
 * reorders their transforms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BubbleRotator
{
	private const int SORT_EVERY_N_FRAME = 1;

	public const float MIN_SCALE = 0.015f;

	public const float MAX_SCALE = 0.033f;

	private const float MAX_DISTANCE = 40f;

	private const float MIN_DISTANCE = 12f;

	private HashSet<BubblesRotation> m_bubbleRotationSet = new HashSet<BubblesRotation>();

	private bool m_isInited;

	private Camera m_currentGameCamera;

	/// <summary>
	/// Starts at 1 and is set to 0 and then back to 1 on each pass, so the block below runs on
	/// every call.
	/// </summary>
	private int currentFrame = 1;

	private List<BubblesRotation> _bubblesForSort = new List<BubblesRotation>();

	public void AddBubble(BubblesRotation in_bubbleRotation)
	{
		if (!m_bubbleRotationSet.Contains(in_bubbleRotation))
		{
			m_bubbleRotationSet.Add(in_bubbleRotation);
		}
	}

	public void RemoveBubble(BubblesRotation in_bubbleRotation)
	{
		m_bubbleRotationSet.Remove(in_bubbleRotation);
	}

	public void Clear()
	{
		m_bubbleRotationSet.Clear();
	}

	public void UpdateBubbleTransform()
	{
		_bubblesForSort.Clear();
		if (!m_isInited)
		{
			m_isInited = true;
			m_currentGameCamera = MonoSingleton<GameCamera>.get.viewControl.mainCamera;
		}
		Vector3 position = m_currentGameCamera.transform.position;
		if (currentFrame >= 1)
		{
			foreach (BubblesRotation bubbleRotation in m_bubbleRotationSet)
			{
				bubbleRotation.DistanceToCamera = Vector3.Distance(position, bubbleRotation.transform.localPosition);
				UpdateScale(bubbleRotation);
				_bubblesForSort.Add(bubbleRotation);
			}
			currentFrame = 0;
			_bubblesForSort.Sort();
			for (int i = 0; i < _bubblesForSort.Count; i++)
			{
				// A sibling index is set only when a bubble's place differs from the previous
				// pass; the stored index is refreshed either way.
				if (_bubblesForSort[i].LastSortIndex != i)
				{
					RectTransform component = _bubblesForSort[i].GetComponent<RectTransform>();
					component.SetSiblingIndex(i);
				}
				_bubblesForSort[i].LastSortIndex = i;
			}
		}
		currentFrame++;
	}

	private void UpdateScale(BubblesRotation bubble)
	{
		if (bubble.AutoScaling)
		{
			float num = 40f - MIN_DISTANCE;
			float num2 = bubble.MaxScale - bubble.MinScale;
			// Distance is clamped to 12..40 and mapped to 0..1; for example, 26 gives t = 0.5, so
			// bubble scales 0.015..0.033 yield 0.024.
			float t = (Mathf.Clamp(bubble.DistanceToCamera, MIN_DISTANCE, 40f) - MIN_DISTANCE) / num;
			float num3 = Mathf.Clamp(num2 * t + bubble.MinScale, bubble.MinScale, bubble.MaxScale);
			bubble.transform.localScale = new Vector3(num3, num3, 0.02f);
		}
	}
}
