// Stands in for the Facebook SDK's app event names and parameter names (an analytics service that can't be had here).
public static class FBAppEventsConstants
{
    public const string EVENT_NAME_COMPLETED_TUTORIAL = "fb_mobile_tutorial_completion";
    public const string EVENT_NAME_PURCHASED = "fb_mobile_purchase";
    public const string EVENT_PARAM_CURRENCY = "fb_currency";
    public const string EVENT_PARAM_CONTENT_ID = "fb_content_id";
    public const string EVENT_PARAM_LEVEL = "fb_level";
    public const string EVENT_PARAM_SUCCESS = "fb_success";
}
