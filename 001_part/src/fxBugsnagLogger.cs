/// <summary>
/// Leaves each message as a breadcrumb, so a crash report carries the lines before it.
/// </summary>
public class fxBugsnagLogger : zalleZoInterface
{
	public void log(zalleZoLevels log_level, string message)
	{
		Bugsnag.leaveBreadcrumb(message);
	}
}
