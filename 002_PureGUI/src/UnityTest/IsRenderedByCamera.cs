/*
 * Checks whether a renderer's world bounds fall inside a camera's view frustum. IsNotVisible
 * passes when they do not.
 */
using System;
using UnityEngine;

namespace UnityTest
{
	public class IsRenderedByCamera : ComparerBaseGeneric<Renderer, Camera>
	{
		public enum CompareType
		{
			IsVisible,
			IsNotVisible
		}

		public CompareType compareType;
		protected override bool Compare(Renderer renderer, Camera camera)
		{
			var planes = GeometryUtility.CalculateFrustumPlanes(camera);
			// This only tests the bounding box against the frustum planes, so an object hidden
			// behind others, or whose box only partly overlaps the view, still counts as rendered.
			var isRendered = GeometryUtility.TestPlanesAABB(planes, renderer.bounds);
			switch (compareType)
			{
				case CompareType.IsVisible:
					return isRendered;
				case CompareType.IsNotVisible:
					return !isRendered;
				default:
					// Any compareType other than the two defined values throws.
					throw new Exception();
			}
		}
	}
}
