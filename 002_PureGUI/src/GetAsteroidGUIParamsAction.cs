/*
 * Requests "get_gui_params" for an object and holds the parameter keys and values used to read the
 * GUI settings it returns: base change flag, resource prefab, hint, button color, text and
 * grayscale, avatar icon and the error action name. Subclasses keep the constructor and constants
 * and change only the action name.
 */
using System.Collections.Generic;

public class GetAsteroidGUIParamsAction : ActionBase
{
    public const string ParamBaseChangeAllowed = "base_change_allowed";
    public const string ParamResourcePrefabCode = "resource";
    public const string ParamResourceUnable = "resource.unable";
    public const string ParamResourcePrefabLayer = "resource_prefab_layer";

    public const string ParamHint = "hint";
    public const string ParamHintShowOnSelectedOnly = "hint.on_selected_only";

    public const string ParamButtonColor = "button.color";
    public const string ParamButtonText = "button.text";
    public const string ParamButtonGrayscale = "button.grayscale";

    public const string ParamAvatarIconId = "avatar_icon_id";

    public const string OnClickErrorActionParamName = "on_click_error_action";

    public const string GreenColor = "green";
    public const string RedColor = "red";
    public const string BlueColor = "blue";

    /// <summary>
    /// Appended straight to the resource name with no separator, unlike the dotted
    /// "resource.unable" key.
    /// </summary>
    public const string UNABLE_POSTFIX = "unable";

    /// <summary>
    /// Maps a resource name to a prefab code; keys of the unavailable variants are the name plus
    /// UNABLE_POSTFIX, e.g. "uraniumunable".
    /// </summary>
    public static Dictionary<string, string> ResourceToPrefabMapping = new Dictionary<string, string>()
    {
        { ResourceType.uranium.ToString(), "999995" },
        { ResourceType.minerals.ToString(), "999994" },
        { ResourceType.gold_ore.ToString(), "999984" },
        { string.Format("{0}{1}", ResourceType.uranium.ToString(), UNABLE_POSTFIX), "999998" },
        { string.Format("{0}{1}", ResourceType.minerals.ToString(), UNABLE_POSTFIX), "999997" },
        { string.Format("{0}{1}", ResourceType.gold_ore.ToString(), UNABLE_POSTFIX), "999985" },
    };

    public GetAsteroidGUIParamsAction(int code, int state, int objId) : base(code, state, objId, 0)
    {
    }

    public override string ActionName { get { return "get_gui_params"; } }
}
