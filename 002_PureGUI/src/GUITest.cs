/*
 * Plain data types describing GUI test scripts: a list of named tests, each a sequence of actions.
 * An action's type picks click, hover, wait, assert and so on. It also carries an element id or
 * path, a timeout and optional text fields.
 */
using UnityEngine;
using System.Collections.Generic;
using PureGUI;

public enum GUIActionType { click, hover, callback, wait, changes, assert, screenshot, select, scroll }

public class GUITestActionData
{
    public GUIActionType type;
    public string id = string.Empty;
    public string path = string.Empty;
    public float timeout = 1.0f;
    public string changes = string.Empty;
    public string message = string.Empty;
    public string target = string.Empty;
}

public class GUITestData
{
    public string name = string.Empty;
    public List<GUITestActionData> actions;
}

public class GUITestsData
{
    public List<GUITestData> tests;
}
