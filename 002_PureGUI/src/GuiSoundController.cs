/*
 * Plays MasterAudio GUI sounds in response to static click and form events raised by buttons,
 * triggers, scroll items and forms. Handlers are attached in OnEnable and detached in OnDisable,
 * so sounds play only while this component is enabled. Every sound first passes PlaySounds, which
 * needs both the static switch and an existing MasterAudio instance.
 */
using DarkTonic.MasterAudio;
using UnityEngine.UI;
using UnityEngine;

public class GuiSoundController : MonoBehaviour
{
	/// <summary>
	/// Static, so it mutes or enables GUI sounds for every instance at once.
	/// </summary>
	public static bool PlayGuiSounds = true;

    void OnEnable()
	{
        FX_Btn.OnBtnClickedSoundSender += OnBtnClicked;
        UIForm.OnFormOpened += OnUIFormOpened;
        UIForm.OnFormClosed += OnUIFormClosed;
        UITrigger.OnClick += OnUITriggerClicked;
        UIScrollItem.OnClick += OnUIScrollItemClicked;
    }

    void OnDisable()
	{
        FX_Btn.OnBtnClickedSoundSender -= OnBtnClicked;
        UIForm.OnFormOpened -= OnUIFormOpened;
        UIForm.OnFormClosed -= OnUIFormClosed;
        UITrigger.OnClick -= OnUITriggerClicked;
        UIScrollItem.OnClick -= OnUIScrollItemClicked;
    }

    void OnBtnClicked(string in_soundName)
	{
	    if (!PlaySounds())
	        return;

	    // The sound name gets a "gui." prefix, so "click" plays "gui.click".
	    MasterAudio.PlaySound(string.Format("{0}.{1}", "gui", in_soundName));
    }

    void OnUITriggerClicked(UITrigger sender)
	{
        if (!PlaySounds())
            return;

	    PlaySoundByTag(sender.SoundTag);
    }

    /// <summary>
    /// Four tags share the same click sound; any other tag plays nothing.
    /// </summary>
    static void PlaySoundByTag(SoundTags tag)
	{
	    switch (tag)
	    {
	        case SoundTags.None:
	            break;
	        case SoundTags.Button:
	        case SoundTags.AutoButton:
	        case SoundTags.CheckBox:
	        case SoundTags.Icon:
                MasterAudio.PlaySound("gui.button_click");
	            break;
	        default:
	            break;
	    }
	}

    void OnUIFormOpened(UIForm form)
	{
        // Forms tagged None stay silent on open; for other forms, PlayOpenFormSound still checks
        // PlaySounds.
        if (form.SoundTag == FormSoundTags.None)
            return;

	    PlayOpenFormSound();
    }

    void OnUIFormClosed(UIForm form)
	{
        if (form.SoundTag == FormSoundTags.None)
            return;

        PlayCloseFormSound();
    }

    static void PlayOpenFormSound()
	{
	    if (!PlaySounds())
	        return;

	    zalleZo.Info("GUISoundController", "gui.open");

        MasterAudio.PlaySound("gui.open");
	}

    static void PlayCloseFormSound()
	{
        if (!PlaySounds())
            return;

        MasterAudio.PlaySound("gui.close");
    }

    void OnUIScrollItemClicked(UIScrollItem item)
	{
        if (!PlaySounds())
            return;

	    switch (item.SoundTag)
	    {
	        case UISounds.form:
                MasterAudio.PlaySound("gui.open");
	            break;
	        case UISounds.button:
                MasterAudio.PlaySound("gui.button_click");
	            break;
	        case UISounds.none:
	            break;
	        default:
	            break;
	    }
	}

    /// <summary>
    /// False when sounds are switched off or no MasterAudio instance exists.
    /// </summary>
    private static bool PlaySounds()
    {
        return PlayGuiSounds && MasterAudio.SafeInstance != null;
    }
}
