/*
 * Builds a custom description string for a map object from its data dictionary.
 */
using System.Collections.Generic;

public delegate string CallbackInfoCustomDescription(MapObject obj, Dictionary<string, object> objectData);
