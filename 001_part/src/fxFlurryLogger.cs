/// <summary>
/// Sends each message that reaches it (ERROR and FATAL) to Flurry as an event.
/// </summary>
public class fxFlurryLogger : zalleZoInterface
{
	public void log(zalleZoLevels log_level, string message)
	{
		FlurryCombo.logEvent(message);
	}
}
