/*
 * Shows a hero control bubble: an icon and a tint for the border and arrows, both picked by class
 * id, a chain of pointer animations, and a fill overlay for the hero's control perk cooldown.
 * Setup picks the icon and color. Show activates the root, plays the first clip and starts a Job
 * that runs PerkCooldownCoroutine. The coroutine checks Perk timing against the synced server time
 * each frame and updates PerkCooldownBack.fillAmount until the perk is available; the job's
 * completion handler then zeroes the fill. OnEnable repeats Setup and Show once ClassId and Code
 * are non-zero, and OnDisable kills the job.
 */
using UnityEngine.UI;
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class UIHeroControlBubble : MonoBehaviour
{
    public GameObject           Root;
    public Animation            AnimationComponent;
    public string               PointerAnimationId;
    public string               UpMoveAnimationId;
    public string               IddleAnimationId;

    public Image                HeroIcon;
    public Image                Border;
    public Image				LeftArrow;
	public Image				TopArrow;
	public Image				RightArrow;
	public Image				DownArrow;
	public Image				BigArrow;

    [HideInInspector]
    public int                  ClassId;
    [HideInInspector]
    public int                  Code;

    /// <summary>
    /// Atlas sprite names keyed by class id; an id not listed gives a null name, so the icon stays
    /// hidden.
    /// </summary>
    private Dictionary<int, string> _heroIconIdList = new Dictionary<int, string>(){
                                                                                    { 6000, "ui_icon_beacon_hero_atlas" },
                                                                                    { 6100, "ui_icon_beacon_hero_raynor" },
                                                                                    { 6200, "ui_icon_beacon_hero_crius" },
                                                                                   };

    /// <summary>
    /// Tint per class id; any class not listed falls back to white in GetColor.
    /// </summary>
    private Dictionary<int, Color> _heroColors = new Dictionary<int, Color>(){
                                                                                    { 6000, new Color(0.96f, 0.77f, 0.0f, 1.0f) },
                                                                                    { 6100, new Color(0.0f, 0.72f, 0.96f, 1.0f) },
                                                                                    { 6200, new Color(0.9f, 0.9f, 0.9f, 1.0f) },
                                                                                  };

    /// <summary>
    /// Last Perk.PerkAvailableAt value seen, used to detect a new cooldown so that _cooldownPeriod
    /// is recomputed only then. It is kept across job restarts.
    /// </summary>
    private long _perkCooldownAt;
    /// <summary>
    /// Value of Perk.PerkIsAvailableAtTime captured when the current cooldown was first seen; the
    /// fill divides the current value by it, so the overlay starts full.
    /// </summary>
    private long _cooldownPeriod;
    private int _heroPerkCooldownId;

    public Image PerkCooldownBack;
    private Job _perkCooldownJob;

    void OnEnable()
    {
        // A bubble that was enabled but never set up stays as it is.
        if (ClassId != 0 && Code != 0)
        {
            Setup(ClassId, Code);
            Show();
        }
    }

    private void OnDisable()
    {
        ReleasePerkCooldownJob();
    }

    public void Setup(int classId, int code)
    {
        if (classId == 0 || code == 0)
            return;

        ClassId = classId;
        Code = code;

        // Hidden first so a failed atlas lookup leaves no stale icon from a previous class.
        HeroIcon.gameObject.SetActive(false);

        if (FormUtility.SetImageFromAtlas(HeroIcon, DictionaryUtils.GetValueOrDefault(_heroIconIdList, classId, null), false, false))
            HeroIcon.gameObject.SetActive(true);

        SetupColor(classId);
    }

    public void SetupAndShow(int classId, int code)
    {
        if (classId == 0 || code == 0)
            return;

        ClassId = classId;
        Code = code;

        // Setup repeats the zero check and the field assignment, so this call has the same effect
        // as calling Setup and then Show.
        Setup(classId, code);
        Show();
    }

    private void SetupColor(int classId)
    {
        Color value = GetColor(classId);
        SetupColorToSprite(Border, value);
        SetupColorToSprite(LeftArrow, value);
		SetupColorToSprite(TopArrow, value);
		SetupColorToSprite(RightArrow, value);
		SetupColorToSprite(DownArrow, value);
		SetupColorToSprite(BigArrow, value);
    }

    private Color GetColor(int classId)
    {
        Color defaultColor = Color.white;
        return DictionaryUtils.GetValueOrDefault(_heroColors, classId, defaultColor);
    }

    private void SetupColorToSprite(Image target, Color c)
    {
        if (target == null)
            return;

        target.color = c;
    }

    public void Show()
    {
        Root.SetActive(true);
        AnimationComponent.Play(PointerAnimationId);

        // Show can be called repeatedly; StartPerkCooldownJob ignores the call while a job is
        // still running.
        StartPerkCooldownJob();
    }

    public void Hide()
    {
        AnimationComponent.Stop();
        Root.SetActive(false);
    }

    /// <summary>
    /// These completion handlers chain the clips: the pointer clip is followed by the upward move,
    /// then by the idle clip, and the idle handler starts nothing further.
    /// </summary>
    public void PointerAnimationCompleted()
    {
        AnimationComponent.Play(UpMoveAnimationId);
    }

    public void UpMoveAnimationCompleted()
    {
        AnimationComponent.Play(IddleAnimationId);
    }

    public void IddleAnimationCompleted()
    {
    }

    private void ControlPerkCooldownValues()
    {
        // Resolved from the hero config on each call, so a hero without control_perk_code gives 0
        // and ends the coroutine.
        _heroPerkCooldownId = GetHeroPerkCooldownId(Code);

        if (_heroPerkCooldownId == 0)
            return;

        long perkTiming = Perk.PerkAvailableAt(_heroPerkCooldownId);
        // The same timing means the same cooldown; leaving _cooldownPeriod untouched lets the fill
        // keep shrinking instead of resetting to 1.
        if (_perkCooldownAt == perkTiming)
            return;

        _perkCooldownAt = perkTiming;
        _cooldownPeriod = Perk.PerkIsAvailableAtTime(_heroPerkCooldownId, MonoSingleton<SyncQueue>.get.serverTime);
    }

    private int GetHeroPerkCode(int heroCode)
    {
        Dictionary<string, object> heroConfig = LibProcessor.GetConfigHeroByCode(heroCode);
        if (heroConfig == null)
            return 0;
        // Missing config or key yields 0, which callers treat as a hero with no perk.
        return (int)DictionaryUtils.GetValueOrDefault<string, object>(heroConfig, "control_perk_code", 0);
    }

    private int GetHeroPerkCooldownId(int heroCode)
    {
        int perkCode = GetHeroPerkCode(heroCode);
        if (perkCode == 0)
            return 0;

		return ControlPerk.GetHeroControlPerkCooldownId(perkCode, heroCode);
    }

    private void ReleasePerkCooldownJob()
    {
        PerkCooldownBack.fillAmount = 0f;

        if (_perkCooldownJob != null)
        {
            // Detached before kill_job so this job can no longer reach
            // PerkCooldownJobCompletedHabdler once it is dropped.
            _perkCooldownJob.jobComplete -= PerkCooldownJobCompletedHabdler;
            JobHelper.kill_job(_perkCooldownJob);
            _perkCooldownJob = null;
        }
    }

    private void StartPerkCooldownJob()
    {
        if (JobHelper.is_running(_perkCooldownJob))
            return ;

        // Drops any finished job and resets the fill to 0 before a new job is made.
        ReleasePerkCooldownJob();

        _perkCooldownJob = Job.make(PerkCooldownCoroutine(), false);
        // However the coroutine ends, completion routes to ReleasePerkCooldownJob, which zeroes
        // the fill.
        _perkCooldownJob.jobComplete += PerkCooldownJobCompletedHabdler;

        _perkCooldownJob.start();
    }

    private void PerkCooldownJobCompletedHabdler(bool val)
    {
        ReleasePerkCooldownJob();
    }

    private IEnumerator PerkCooldownCoroutine()
    {
        if (Code == 0)
            yield break;

        ControlPerkCooldownValues();

        if (_heroPerkCooldownId == 0)
            yield break ;

        while (!Perk.PerkIsAvailable(_heroPerkCooldownId, MonoSingleton<SyncQueue>.get.serverTime))
        {
            // A zero period means no measurable cooldown, and leaving here also keeps the division
            // below from dividing by zero.
            if (_cooldownPeriod == 0)
                yield break;

            // Example: if _cooldownPeriod is 30 and PerkIsAvailableAtTime now returns 12, the fill
            // is 12/30 = 0.4; Clamp01 keeps any other ratio inside 0..1.
            PerkCooldownBack.fillAmount = Mathf.Clamp01((float)Perk.PerkIsAvailableAtTime(_heroPerkCooldownId, MonoSingleton<SyncQueue>.get.serverTime) / (float)_cooldownPeriod);
            yield return null;

            // Re-read after each frame, so a new cooldown timing updates _cooldownPeriod while the
            // loop is running.
            ControlPerkCooldownValues();
        }
    }
}
