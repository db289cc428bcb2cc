// Stands in for Bugsnag's Unity notifier (a crash-report service that can't be had here): keeps breadcrumbs, tabs and context, sends nothing.
using System.Collections.Generic;
using UnityEngine;

public class Bugsnag
{
    /// <summary>
    /// The notifier keeps only the latest breadcrumbs.
    /// </summary>
    private const int MAX_BREADCRUMBS = 20;

    private static readonly Queue<string> breadcrumbs = new Queue<string>();
    private static readonly Dictionary<string, Dictionary<string, string>> tabs = new Dictionary<string, Dictionary<string, string>>();

    /// <summary>
    /// Null until initBugsnag.
    /// </summary>
    public static Bugsnag instance;

    public static string Context;

    public static void initBugsnag()
    {
        if (instance == null)
            instance = new Bugsnag();
    }

    public static void leaveBreadcrumb(string message)
    {
        breadcrumbs.Enqueue(message);
        if (breadcrumbs.Count > MAX_BREADCRUMBS)
            breadcrumbs.Dequeue();
    }

    public static void AddToTab(string tabName, string attributeName, string attributeValue)
    {
        if (!tabs.ContainsKey(tabName))
            tabs[tabName] = new Dictionary<string, string>();
        tabs[tabName][attributeName] = attributeValue;
    }

    /// <summary>
    /// The notifier would report an error or exception here, with the breadcrumbs, tabs and context; nothing is sent.
    /// </summary>
    public void HandleLog(string logString, string stackTrace, LogType type)
    {
    }
}
