/*
 * Holds breadcrumb action names from the config's "breadcrumb" section. InitBreadcrumbActions
 * clears the list and refills it from the "actions" string array.
 */
using System.Collections.Generic;
using System;

public static class Breadcrumb
{
    private static List<string> _breadcrumbActions = new List<string>();
    public static List<string> BreadcrumbActions { get { return _breadcrumbActions; } }

    public static void InitBreadcrumbActions()
    {
        try
        {
            _breadcrumbActions.Clear();
            
            // A lookup failure leaves the list empty and is reported through zalleZo.Error. A
            // value that is not a string[] gives null, which also leaves the list empty.
            var actions = MonoSingleton<Config>.get.Value<Dictionary<string, object>>("breadcrumb")["actions"] as string[];
            if (actions != null)
                _breadcrumbActions.AddRange(actions);
        }
        catch (Exception e)
        {
            zalleZo.Error(e);
        }
    }
}
