/*
 * Static pass-through from the game to Prime31's Flurry analytics plugin. Timed events are started
 * by name and closed with `endTimedEvent` under the same name.
 */
using Prime31;

public static class FlurryCombo {

	public static void setUserId(string userId) {
		FlurryAnalytics.setUserID(userId);
	}

	public static void logEvent(string event_name) {
		FlurryAnalytics.logEvent(event_name);
	}
	
	/// <summary>
	/// The `true` flag marks the event as timed, so it stays open until `endTimedEvent` is called
	/// with the same name.
	/// </summary>
	public static void logTimedEvent(string event_name) {
		FlurryAnalytics.logEvent(event_name, true);
	}

	public static void logTimedEvent(string event_name, System.Collections.Generic.Dictionary<string, string> parameters) {
		FlurryAnalytics.logEvent(event_name, parameters, true);
	}
	
	public static void endTimedEvent(string event_name) {
		FlurryAnalytics.endTimedEvent(event_name);
	}

	public static void startSession() {
		FlurryAnalytics.startSession("YOUR_FLURRY_API_KEY", false);
	}
}
