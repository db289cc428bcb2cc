using System;

public class PushMessage
{
	/// <summary>
	/// Compared with local DateTime.Now; a past time yields a negative delay.
	/// </summary>
	public DateTime time_at;
	public string title;
	public string subtitle;
	public string body = null;
	public string category;
	public string data = null;
    /// <summary>
    /// Android only checks for null here: any name just turns sound on.
    /// </summary>
    public string sound = "default";
    public bool vibrate = true;
	public int pushes_counter;
	public bool one_time_push = true;
	public bool tile = false;
	// For platform specific implemenatation we can add options for message view visual effect.
	// Currently it will be ignored by other platforms.
	public string message_view = "general";

	public override string ToString()
	{
		return string.Format("<Push> at: {0}, title: {1}, subtitle: {2}, body {3}, data: {4}, counter: {5}, sound: {6}, category: {7}, tile : {8}",
                             time_at, title, subtitle, body, data, pushes_counter, sound, category, tile);
	}

}
