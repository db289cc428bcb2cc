/*
 * Something that supplies an area Rect and a Unity Transform on request.
 */
using UnityEngine;

namespace PureGUI
{
	public interface IClipingSetupInterface
	{
		Rect GetAreaRect();

		Transform GetTransform();
	}
}
