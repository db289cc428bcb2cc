/// <summary>
/// Callback given an action, a URL string and a flag for the blur screen.
/// </summary>
public delegate void OnPopupActionQuery(string action, string url, bool disableBlurscreen);
