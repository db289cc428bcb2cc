/*
 * Callback that takes no arguments and returns a GameObject.
 */
using UnityEngine;

public delegate GameObject RestoreGameObjectCallback();
