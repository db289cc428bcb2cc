/*
 * Builds a custom title for a map object from its data and localized name.
 */
using System.Collections.Generic;

public delegate string CallbackInfoCustomTitle(MapObject obj, Dictionary<string, object> objectData, string localizedName);
