/*
 * Marks form fields with a configuration key. Once the GUI singleton reports it is initialized,
 * InitializeFilter copies the localized string found under each field's key into that field's
 * label widget Filter. Keyboard later uses Filter as a regex and strips its matches from typed
 * text.
 */
using System;
using PureGUI;
using UnityEngine;
using System.Reflection;

public class Filter : System.Attribute
{

    string _confgKey;

    public Filter(string filterConfgKey)
    {
        _confgKey = filterConfgKey;
    }

    public static void InitializeFilter(Type certainType, PureForm form )
    {
        if (!GUIBehaviour.isInstantinated)
            return;
        if (!GUIBehaviour.get.Initialized)
            return;

        FieldInfo[] fieldInfos = certainType.GetFields();
        foreach ( FieldInfo fi in fieldInfos )
        {
            Filter[] atts = fi.GetCustomAttributes(typeof(Filter), false) as Filter[];
            if (atts == null)
                continue;
            if (atts.Length == 0)
                continue;
            Filter filterAtt = atts[0];
            // A null or empty lookup result skips this field and leaves the widget's current
            // Filter untouched.
            string exclusion = L10N.GetLocalizedL10NInfo(filterAtt._confgKey, false);
            if ( string.IsNullOrEmpty(exclusion))
                continue;
            PureLORLEBEXLabelWidget textWidget = fi.GetValue(form) as PureLORLEBEXLabelWidget;
            if ( textWidget == null )
                return;
            textWidget.Filter = exclusion;
        }
    }
}
