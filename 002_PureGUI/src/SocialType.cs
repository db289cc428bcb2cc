/// <summary>
/// The social networks and what is sent through them.
/// </summary>
public enum SocialType
{
	fb,
	fb_invite,
	gc,
	gc_invite,
	twitter
}
