/*
 * Lets callers use FormUtility helpers as extension calls on a Behaviour, an Image or an int. Each
 * method passes its arguments unchanged to the FormUtility method of the same name and returns
 * that method's result.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// FormUtility helpers called as extension methods.
/// </summary>
public static class FormUtilityExtensions
{
    public static T FindParentObject<T>(this Behaviour sender) where T : Component
    {
        return FormUtility.FindParentObject<T>(sender);
    }

    public static bool SetImageFromAtlas(this Image target, string iconId, bool resizeTargetByNativeSize = false, bool applyCustomPivot = false)
    {
        return FormUtility.SetImageFromAtlas(target, iconId, resizeTargetByNativeSize, applyCustomPivot);
    }

    /// <summary>
    /// The seconds value is passed through as is; FormUtility.FormatSeconds decides what
    /// returnThree and shortTimeNames change.
    /// </summary>
    public static string FormatSeconds(this int seconds, bool returnThree = false, bool shortTimeNames = false)
    {
        return FormUtility.FormatSeconds(seconds, returnThree, shortTimeNames);
    }

    public static string FormatSecondsWithoutZeros(this int seconds, bool returnThree = false, bool shortTimeNames = false)
    {
        return FormUtility.FormatSecondsWithoutZeros(seconds, returnThree, shortTimeNames);
    }
}
