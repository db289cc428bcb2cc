/*
 * Keeps a stack of clipping setups and drives a scissor camera from the most recently enabled one.
 * The setup's area is turned into a normalized viewport rect and a matching camera position and
 * orthographic size. The camera is disabled while the stack is empty. ConvertRect divides by
 * PureCamera's AspectDPI × coefficient, so the rect matches the main GUI projection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PureGUI
{
    [ExecuteInEditMode, RequireComponent(typeof(Camera)), AddComponentMenu("")]
    [System.Serializable]
    public class PureCamera_Clipping : MonoSingleton<PureCamera_Clipping>
    {
        /// <summary>
        /// Setup stack
        /// </summary>
        private List<PureClippingSetup> clippings = new List<PureClippingSetup>();

        /// <summary>
        /// The camera stays disabled until EnableClipping pushes a setup.
        /// </summary>
        private void Start()
        {
            Rect rect = ConvertRect(new Vector3(-Screen.width / 2, Screen.height / 2, 0), new Rect(0, 0, (float)Screen.width, (float)Screen.height));
            camera.enabled = false;

            clippings.Clear();
        }

        /// <summary>
        /// The top setup is reapplied every frame, so a moving or resizing clip area follows on
        /// screen.
        /// </summary>
        private void LateUpdate()
        {
            if (clippings.Count > 0)
            {
                PureClippingSetup clipping = clippings[clippings.Count - 1];
                SetScissorRect(camera, clipping);
            }
        }

        /// <summary>
        /// A setup can be pushed more than once; it takes effect at the next LateUpdate.
        /// </summary>
        public void EnableClipping(PureClippingSetup setup)
        {
            camera.enabled = true;
            clippings.Add(setup);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry; if setups remain, the new top is
        /// applied at once.
        /// </summary>
        public void DisableClipping(PureClippingSetup setup)
        {
            clippings.Remove(setup);

            if (clippings.Count > 0)
            {
                PureClippingSetup clipping = clippings[clippings.Count - 1];
                SetScissorRect(camera, clipping);
            }
            else
            {
                camera.enabled = false;
            }
        }

        /// <summary>
        /// Example on a 1024×768 screen with scale 1: position (−512, 384) and rect (0, 0, 1024,
        /// 768) give x = 0 and y = 384 − 768 − 0 + 384 = 0, so the normalized rect is (0, 0, 1, 1).
        /// </summary>
        private static Rect ConvertRect(Vector3 position, Rect rect)
        {
            // We need to implement common scale and position for all cameras system to achive correct scissor rect on any resolution.
            if (PureCamera.IsInstantiated)
            {
                // Without a PureCamera, no scaling is applied and GUI units are treated as pixels.
                float scale = PureCamera.Instance.AspectDPI * PureCamera.Instance.OrtographicCoefficient;

                position.x /= scale;
                position.y /= scale;

                rect.x /= scale;
                rect.y /= scale;
                rect.width /= scale;
                rect.height /= scale;
            }

            // Y-Axis inverted
            rect.x = position.x + Screen.width / 2 + rect.x;
            rect.y = Screen.height / 2 - rect.height - rect.y + position.y;

            return new Rect() { x = rect.x / Screen.width, width = rect.width / Screen.width, y = rect.y / Screen.height, height = rect.height / Screen.height };
        }

        /// <summary>
        /// A null camera or setup is ignored.
        /// </summary>
        public static void SetScissorRect<T>(Camera in_camera, T in_clipingSetup) where T : IClipingSetupInterface
        {
            if (in_camera == null || in_clipingSetup == null)
            {
                return;
            }

            Rect areaRect = in_clipingSetup.GetAreaRect();
            Vector3 position = in_clipingSetup.GetTransform().position;

            // Half the area height as orthographic size makes the clip area fill the viewport
            // vertically.
            in_camera.orthographicSize = areaRect.height * 0.5f;

            Rect rect = ConvertRect(position, areaRect);
            in_camera.rect = rect;

            // Camera position
            Vector3 cameraPosition = position;
            cameraPosition.z = 0;
            // The area's Y grows downward relative to the transform, so its centre is subtracted
            // from Y but added to X.
            cameraPosition.y -= areaRect.center.y;
            cameraPosition.x += areaRect.center.x;
            in_camera.transform.position = cameraPosition;
        }

        /// <summary>
        /// Draws the same area as a red wire box in the editor, centred the way SetScissorRect
        /// positions the camera.
        /// </summary>
        public static void DrawScissorRect<T>(T in_clipingSetup) where T : IClipingSetupInterface
        {
            Rect rect = in_clipingSetup.GetAreaRect();
            Gizmos.color = Color.red;
            Vector3 cameraPosition = in_clipingSetup.GetTransform().position;
            cameraPosition.y -= rect.center.y;
            cameraPosition.x += rect.center.x;
            Gizmos.DrawWireCube(cameraPosition, new Vector3(rect.width, rect.height, 0));
        }
    }
}
