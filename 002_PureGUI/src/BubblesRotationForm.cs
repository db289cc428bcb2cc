/*
 * Each LateUpdate, places the PureWidget Obj on screen near a world object, offset along the
 * camera's viewing direction flattened onto the ground plane. The length of that offset comes from
 * zoom_scale[width - 1]. OnEnable saves the widget's scale and OnDisable restores it, because
 * LateUpdate multiplies that scale by finalScaleAmp.
 */
using UnityEngine;
using PureGUI;

public class BubblesRotationForm : MonoBehaviour
{
public Transform obj_transform;
public PureGUI.PureWidget Obj;
public Vector3 bubble_offset;
private Vector3 _initialScale;
public int width;
public float finalOffsetY = 90f;
public float[] zoom_scale;
public float finalScaleAmp = 1f;

private void OnEnable()
{
_initialScale = Obj.transform.localScale;
}

private void OnDisable()
{
Obj.transform.localScale = _initialScale;
}

private void LateUpdate()
{
// width acts as a 1-based index into zoom_scale; zero, a value past the array's length, or a
// missing target turns this object off.
if (obj_transform == null || zoom_scale.Length < width || width == 0)
{
gameObject.SetActive(false);
return;
}
Vector3 dir = MonoSingleton<GameCamera>.get.transform.position - MonoSingleton<GameCamera>.get.viewControl.mainCamera.transform.position;
dir.y = 0;
dir.Normalize();
dir = dir * zoom_scale[width - 1];
Vector3 pos = obj_transform.position;
pos.y = 0f;
Vector3 screenPos = MonoSingleton<GameCamera>.get.viewControl.mainCamera.WorldToScreenPoint(pos + dir);
screenPos.y -= this.finalOffsetY / PureCamera.Instance.AspectDPI;
// A negative z means the point is behind the camera, so the widget is moved far off screen.
if (screenPos.z < 0)
{
screenPos.x = -10000;
screenPos.y = -10000;
}
else if (screenPos.y < 0)
{
// When the point falls below the bottom of the screen, the offset is mirrored to the other side of
// the object and projected again.
dir *= -1;
screenPos = MonoSingleton<GameCamera>.get.viewControl.mainCamera.WorldToScreenPoint(pos + dir);
}
Obj.transform.localScale = _initialScale * finalScaleAmp;
// Converts screen pixels, with the origin at the bottom left, to coordinates centred on the screen
// with Y pointing down. For example, on a 1000-wide screen x = 600 gives 100 * AspectDPI.
Obj.Transform.X = (screenPos.x - PureCamera.Instance.ScreenWidth/2f) * PureCamera.Instance.AspectDPI;
Obj.Transform.Y = (PureCamera.Instance.ScreenHeight/2f - screenPos.y) * PureCamera.Instance.AspectDPI;
Obj.Transform.UpdateTransform();
}
}
