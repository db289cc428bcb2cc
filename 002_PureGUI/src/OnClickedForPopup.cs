/*
 * Callback taking a dictionary of named parameters, string keys to object values.
 */
using System.Collections.Generic;

public delegate void OnClickedForPopup(Dictionary<string, object> param);
