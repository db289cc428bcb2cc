/// <summary>
/// Callback that receives one string, given as a sound name, and returns nothing.
/// </summary>
public delegate void OnBtnClickedSoundSender(string in_soundName);
