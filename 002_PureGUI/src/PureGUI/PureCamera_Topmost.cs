using System;
using UnityEngine;

namespace PureGUI
{
    /// <summary>
    /// The camera of the layer drawn over every other PureGUI layer.
    /// </summary>
    [ExecuteInEditMode, RequireComponent(typeof(Camera)), AddComponentMenu("")]
    [Serializable]
    public class PureCamera_Topmost : MonoSingleton<PureCamera_Topmost>
    {
    }
}
