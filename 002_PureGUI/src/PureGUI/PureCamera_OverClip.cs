/*
 * Holds the over-clip layer camera and records its depth the first time it is read, either in
 * Awake or through InitialCameraDepth. Later changes to the camera's depth do not alter the
 * recorded value.
 */
using System;
using UnityEngine;

namespace PureGUI
{
    [ExecuteInEditMode, RequireComponent(typeof(Camera)), AddComponentMenu("")]
    [Serializable]
    public class PureCamera_OverClip : MonoSingleton<PureCamera_OverClip>
    {
        /// <summary>
        /// Null until first read; after that fixed for the component's lifetime.
        /// </summary>
        private float? _initialCameraDepth;

        public float InitialCameraDepth
        {
            get { RememberInitialCamearDepth(); return _initialCameraDepth.Value; }
        }

        private void RememberInitialCamearDepth()
        {
            if (_initialCameraDepth == null)
            {
                _initialCameraDepth = gameObject.GetComponent<Camera>().depth;
            }
        }

        private void Awake()
        {
            RememberInitialCamearDepth();
        }
    }
}
