/*
 * Turns the assigned switch widget's Enabled off when the scene starts.
 */
using UnityEngine;

public class EnabledTest : MonoBehaviour
{
public PureGUI.PureSwitchWidget Widget;

private void Start()
{
Widget.Enabled = false;
}
}
