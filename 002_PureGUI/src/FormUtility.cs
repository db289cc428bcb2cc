/*
 * Static helpers for GUI forms: they instantiate icons and 3D models for UI renderers, format
 * counts and durations into display strings, map crystal and resource types to atlas sprites, and
 * convert between screen pixels and a normalized GUI space. The model helpers share one path: a
 * prefab is looked up through ResourcesManager and instantiated, then PrepareForGuiRenderer sets
 * its LOD, looping default animation and effects, and the object is handed to the UIRenderer3D.
 * Each duration formatter splits a second count into days, hours, minutes and seconds with integer
 * division and remainders; they differ in which zero fields they drop and how many fields they
 * show. The resolution converters and GetNormalizedScreenSize all switch between a width-based and
 * a height-based scale at an aspect ratio of 1.5, so their results agree. Apart from three
 * constants, the helpers here keep no state of their own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class FormUtility : MonoBehaviour
{
    /// <summary>
    /// Thresholds for FormatedDigitsToSeparatoredText; the comparisons against them are strict, so
    /// exactly 1000 is not abbreviated.
    /// </summary>
    private const int billion = 1000000000;
    private const int million = 1000000;
    private const int thousand = 1000;
    
    /// <summary>
    /// Builds the resource key as Icons/ followed by the name and .1, then loads it synchronously,
    /// passing the same string as both identifiers. The result is a fresh instance on the given
    /// layer, or null after a warning when nothing usable came back.
    /// </summary>
    public static GameObject SetIcon(string name, int layer)
    {
        string iconName = string.Format("{0}{1}.{2}", "Icons/", name, "1");

        var downloadInfo = MonoSingleton<ResourcesManager>.get.DownloadSync(iconName, iconName, null);

        // If the requested asset is not a GameObject, the cast yields null and the replacement
        // asset is used instead; the method gives up only when both are null.
        GameObject iconPrefab = downloadInfo.RequestedAsset as GameObject ?? downloadInfo.ReplacementAsset;

        if(iconPrefab == null)
        {
            zalleZo.Warn( "FormUtility -> SetIcon",
                        string.Format(GlobalConstants.FormUtilityConstants.IconNotFoundText,
                                      name ));
            return null;
        }

        return SetupIcon(iconPrefab, layer);
    }

    /// <summary>
    /// Works on a clone, so the loaded prefab's own layer is left as it was; despite its name,
    /// layerName is a layer index.
    /// </summary>
    private static GameObject SetupIcon(GameObject iconPrefab, int layerName)
    {
        GameObject instantiatedIconPrefab = (GameObject)Instantiate(iconPrefab);
        ObjectLayer.SetLayerForObject(instantiatedIconPrefab, layerName, true);

        return instantiatedIconPrefab;
    }

    /// <summary>
    /// Abbreviates with the B, M or K suffix constant, rounding to two decimals with midpoints away
    /// from zero. For example, 1234567 is above a million, so it becomes 1.234567, rounds to 1.23,
    /// and is printed as that value, a space and the M suffix. Values of 1000 or less, including
    /// zero and negatives, come back as plain digits. The decimal separator follows the current
    /// culture.
    /// </summary>
    public static string FormatedDigitsToSeparatoredText(int number)
    {
        string strEnd = String.Empty;
        double val = number;
        
        if (number > billion)
        {
            strEnd = GlobalConstants.FormUtilityConstants.B;
            val = Math.Round(number / 1000000000.0, 2, MidpointRounding.AwayFromZero);
        }
        else if (number > million)
        {
            strEnd = GlobalConstants.FormUtilityConstants.M;
            val = Math.Round(number / 1000000.0, 2, MidpointRounding.AwayFromZero);
        }
        else if (number > thousand)
        {
            strEnd = GlobalConstants.FormUtilityConstants.K;
            val = Math.Round(number / 1000.0, 2, MidpointRounding.AwayFromZero);
        }
        else return number.ToString(); 

        return string.Format("{0} {1}", val, strEnd);

    }

    /// <summary>
    /// Shows at most two units: the largest non-zero one and the next lower remainder. The pairs
    /// are weeks with days, days with hours, hours with minutes, or, below an hour, optional
    /// minutes plus seconds. The variable sec holds the first part and min the second, whatever
    /// units they are.
    /// </summary>
    public static string FormatSecondsForShield(int seconds)
    {
        string sec = string.Empty;
        string min = string.Empty;

        int minutes = seconds / 60;
        int hours = minutes / 60;

        // обработка часов и дней
        int days = hours / 24;
        int weeks = days / 7;

        if (weeks != 0)
        {
            sec = string.Format("{0}" + GlobalConstants.FormUtilityConstants.w, weeks);
            if (days != 0)
            {
                min = string.Format(" {0}" + GlobalConstants.FormUtilityConstants.d, days % 7);
            }
        }
        else
        {
            if (days != 0)
            {
                sec = string.Format("{0}" + GlobalConstants.FormUtilityConstants.d, days);
                // The test is on the total, not the remainder, so the lower unit is printed even
                // when it is zero; for example, 7200 seconds gives 2 with the hour suffix followed
                // by 0 with the minute suffix.
                if (hours != 0)
                {
                    min = string.Format(" {0}" + GlobalConstants.FormUtilityConstants.h, hours % 24);
                }
            }
            else
            {
                if (hours != 0)
                {
                    sec = string.Format("{0}" + GlobalConstants.FormUtilityConstants.h, hours);
                    if (minutes != 0)
                    {
                        min = string.Format(" {0}" + GlobalConstants.FormUtilityConstants.m, minutes % 60);
                    }
                }
                else
                {
                    if (minutes != 0)
                    {
                        // The trailing space after the minute suffix separates the minutes from
                        // the seconds appended next.
                        sec = string.Format("{0}" + GlobalConstants.FormUtilityConstants.m + " ", minutes % 60);
                    }

                    // Under an hour the seconds are always appended, so 0 gives 0 with the seconds
                    // suffix, and 59 gives 59 seconds with no minutes part.
                    min = string.Format("{0}" + GlobalConstants.FormUtilityConstants.s, seconds % 60);
                }
            }
        }
        return string.Format("{0}{1}", sec, min);
    }

    /// <summary>
    /// Lists only the units whose remainder is non-zero. With returnThree false, up to four fields
    /// are shown. With returnThree true, seconds are dropped when there is at least one day, and
    /// days are dropped otherwise, so at most three fields appear. shortTimeNames picks the
    /// one-letter suffix constants instead of words. For example, 90061 seconds (1 day, 1 hour, 1
    /// minute, 1 second) shows all four units without returnThree, and only day, hour and minute
    /// with it. An input of 0 gives an empty string.
    /// </summary>
    public static string FormatSecondsWithoutZeros(int seconds, bool returnThree = false, bool shortTimeNames = false)
    {
        string result = string.Empty;

        int minutes = seconds / 60;
        int hours = minutes / 60;
        // обработка часов и дней
        int days = hours / 24;

        if (!returnThree) //если выводить три поля пришло 3, то оно True
        {
            if (shortTimeNames == true)
            {
                if (days != 0)
                    result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.d + " ", days);
                if (hours % 24 != 0)
                    result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.h + " ", hours % 24);
                if (minutes % 60 != 0)
                    result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.m + " ", minutes % 60);
                if (seconds % 60 != 0)
                    result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.s, seconds % 60);
            }
            else
            {
                // In long form exactly one day uses the singular constant; any other non-zero
                // count takes the word that L10N returns for that count.
                if (days == 1)
                {
                    result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.day + " ", days);
                }
                else
                {
                    if (days != 0)
                        result += string.Format("{0} " + L10N.GetPluralizedWithoutDigitalValue(GlobalConstants.FormUtilityConstants.days, days.ToString()) + " ", days);
                }

                // The singular test uses total hours, so it fires only for 3600 to 7199 seconds.
                // With a day present, for example 25 hours, the hrsp branch prints the remainder 1
                // instead.
                if (hours == 1)
                {
                    result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hour + " ", hours);
                }
                else
                {
                    if (hours % 24 != 0)
                        result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hrsp + " ", hours % 24);
                }

                if (minutes % 60 != 0)
                    result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.minp + " ", minutes % 60);
                if (seconds % 60 != 0)
                    result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.secp + " ", seconds % 60);
            }

        }
        else
        {
            // With returnThree and at least one day, the layout is days, hours and minutes, and
            // seconds are never shown.
            if (days != 0)
            {
                if (shortTimeNames)
                {
                    result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.d + " ", days);
                    if (hours % 24 != 0)
                        result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.h + " ", hours % 24);
                    if (minutes % 60 != 0)
                        result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.m, minutes % 60);
                }
                else
                {
                    if (days == 1)
                    {
                        result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.day + " ", days);
                    }
                    else
                    {
                        result += string.Format("{0} " + L10N.GetPluralizedWithoutDigitalValue(GlobalConstants.FormUtilityConstants.days, days.ToString()) + " ", days);
                    }

                    if (hours == 1)
                    {
                        result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hour + " ", hours);
                    }
                    else
                    {
                        if (hours % 24 != 0)
                            result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hrsp + " ", hours % 24);
                    }
                    if (minutes % 60 != 0)
                        result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.minp + " ", minutes % 60);
                }
            }
            else
            {
                // Under a day the three fields are hours, minutes and seconds, each still omitted
                // when zero.
                if (shortTimeNames)
                {
                    if (hours % 24 != 0)
                        result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.h + " ", hours % 24);
                    if (minutes % 60 != 0)
                        result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.m + " ", minutes % 60);
                    if (seconds % 60 != 0)
                        result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.s, seconds % 60);
                }
                else
                {
                    if (hours == 1)
                    {
                        result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hour + " ", hours);
                    }
                    else
                    {
                        if (hours % 24 != 0)
                            result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hrsp + " ", hours % 24);
                    }
                    if (minutes % 60 != 0)
                        result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.minp + " ", minutes % 60);
                    if (seconds % 60 != 0)
                        result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.secp, seconds % 60);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Peels off days, hours, minutes and seconds in turn by subtraction. fullName takes the
    /// pluralized words from L10N instead of number plus suffix. With includeSeconds false the
    /// seconds text stays empty, so 45 seconds yields an empty string, as does 0.
    /// </summary>
    public static string FormatSecondsTwoMaxNoZeros(int seconds, bool fullName = false, bool includeSeconds = true)
    {
        int days = seconds / (24 * 60 * 60);
        string strDays = string.Empty;
        if (days > 0)
        {
            if (fullName)
                strDays = L10N.GetPluralOfTimeMemberTypeEnum(days, TimeMemberType.day);
            else
                strDays = string.Format("{0}{1}", days, GlobalConstants.FormUtilityConstants.d);
        }

        // Each subtraction keeps only the remainder below the unit just taken, so later divisions
        // never exceed 23 hours or 59 minutes. For example, 90061 gives 1 day, leaving 3661, which
        // gives 1 hour, leaving 61, which gives 1 minute and 1 second.
        seconds -= days * (24 * 60 * 60);

        int hours = seconds / (60 * 60);
        string strHours = string.Empty;
        if (hours > 0)
        {
            if (fullName)
                strHours = L10N.GetPluralOfTimeMemberTypeEnum(hours, TimeMemberType.hour);
            else
                strHours = string.Format("{0}{1}", hours, GlobalConstants.FormUtilityConstants.h);
        }


        seconds -= hours * (60 * 60);

        int minutes = seconds / 60;
        string strMinutes = string.Empty;
        if (minutes > 0)
        {
            if (fullName)
                strMinutes = L10N.GetPluralOfTimeMemberTypeEnum(minutes, TimeMemberType.minute);
            else
                strMinutes = string.Format("{0}{1}", minutes, GlobalConstants.FormUtilityConstants.m);
        }


        seconds -= minutes * 60;
        string strSeconds = string.Empty;
        if (seconds > 0)
        {
            if (includeSeconds)
            {
                if (fullName)
                    strSeconds = L10N.GetPluralOfTimeMemberTypeEnum(seconds, TimeMemberType.second);
                else
                    strSeconds = string.Format("{0}{1}", seconds, GlobalConstants.FormUtilityConstants.s);
            }
        }

        // The chain picks the largest non-zero unit and adds the next one only if that is
        // non-zero. For example, 86700 seconds (1 day, 0 hours, 5 minutes) yields the days text
        // alone, and 90061 yields days and hours.
        if (days > 0)
        {
            return string.Format("{0}{1}", strDays, string.Format("{0}", (!string.IsNullOrEmpty(strHours)) ? " " + strHours : string.Empty));
        }
        else if (hours > 0)
        {
            return string.Format("{0}{1}", strHours, string.Format("{0}", (!string.IsNullOrEmpty(strMinutes)) ? " " + strMinutes : string.Empty));
        }
        else if (minutes > 0)
        {
            return string.Format("{0}{1}", strMinutes, string.Format("{0}", (!string.IsNullOrEmpty(strSeconds)) ? " " + strSeconds : string.Empty));
        }
        else return string.Format("{0}", strSeconds);
    }


    /// <summary>
    /// Same splitting and flags as FormatSecondsWithoutZeros, but once a higher unit is shown, the
    /// lower ones are kept even when zero. For example, 3605 seconds with short names gives 1 hour,
    /// 0 minutes and 5 seconds, because the minutes test also passes when hours%24 is non-zero.
    /// </summary>
    public static string FormatSeconds(int seconds, bool returnThree = false, bool shortTimeNames = false)
    {
        string result = string.Empty;

        int minutes = seconds / 60;
        int hours = minutes / 60;
        // обработка часов и дней
        int days = hours / 24;

        if (!returnThree) //если выводить три поля пришло 3, то оно True
        {
            if (shortTimeNames == true)
            {
                if (days != 0)
                    result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.d + " ", days);
                // Leading zero units are skipped, and from the first non-zero unit downward every
                // field is printed. Seconds are unconditional, so 0 gives 0 with the seconds
                // suffix, and 86400 gives 1 day, 0 hours, 0 minutes and 0 seconds.
                if (hours % 24 != 0 || days != 0)
                    result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.h + " ", hours % 24);
                if (minutes % 60 != 0 || hours % 24 != 0 || days != 0)
                    result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.m + " ", minutes % 60);
                result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.s, seconds % 60);
            }
            else
            {
                if (days == 1)
                {
                    result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.day + " ", days);
                }
                else
                {
                    if (days != 0)
                        result += string.Format("{0} " + L10N.GetPluralizedWithoutDigitalValue(GlobalConstants.FormUtilityConstants.days, days.ToString()) + " ", days);
                }

                // Unlike FormatSecondsWithoutZeros, the long form here always uses the hrsp
                // constant for hours, with no singular case.
                if (hours % 24 != 0 || days != 0)
                    result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hrsp + " ", hours % 24);
                if (minutes % 60 != 0 || hours % 24 != 0 || days != 0)
                    result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.minp + " ", minutes % 60);

                result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.secp, seconds % 60);
            }

        }
        else
        {
            // With returnThree and at least one day, days, hours and minutes are printed
            // unconditionally, zeros included, and seconds are omitted.
            if (days != 0)
            {
                if (shortTimeNames)
                {
                    result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.d + " ", days);
                    result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.h + " ", hours % 24);
                    result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.m, minutes % 60);
                }
                else
                {
                    if (days == 1)
                    {
                        result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.day + " ", days);
                    }
                    else
                    {
                        result += string.Format("{0} " + L10N.GetPluralizedWithoutDigitalValue(GlobalConstants.FormUtilityConstants.days, days.ToString()) + " ", days);
                    }

                    result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hrsp + " ", hours % 24);
                    result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.minp, minutes % 60);
                }
            }
            else
            {
                // Under a day with returnThree, hours appear only if non-zero, minutes if they or
                // the hours are non-zero, and seconds always; here hours%24 equals the total
                // hours.
                if (shortTimeNames)
                {
                    if (hours % 24 != 0)
                        result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.h + " ", hours % 24);
                    if (minutes % 60 != 0 || hours % 24 != 0)
                        result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.m + " ", minutes % 60);
                    result += string.Format("{0}" + GlobalConstants.FormUtilityConstants.s, seconds % 60);
                }
                else
                {
                    if (hours % 24 != 0)
                        result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.hrsp + " ", hours % 24);
                    if (minutes % 60 != 0 || hours % 24 != 0)
                        result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.minp + " ", minutes % 60);
                    result += string.Format("{0} " + GlobalConstants.FormUtilityConstants.secp, seconds % 60);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Loads the prefab with the path as both arguments, instantiates it and hands the clone to the
    /// renderer without calling PrepareForGuiRenderer. Returns false, creating nothing, when no
    /// prefab is found.
    /// </summary>
    public static bool SetModelToRenderer(UIRenderer3D renderer, string path)
    {
        GameObject prefab = ResourcesManager.GetPrefab(path, path);
        if (prefab != null)
        {
            GameObject model = Instantiate(prefab) as GameObject;
            renderer.SetObjectToRender(model);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unit variant: finds the prefab by unit code and asset version, prepares the clone for the
    /// GUI and then renders it. A missing prefab is silently ignored.
    /// </summary>
    public static void SetModelToRenderer(UIRenderer3D renderer, MapObject in_logicMapObject, Boolean in_isUnit, string unitCode, string asset_version)
    {
        GameObject unitPrefab = ResourcesManager.FindPrefabForUnit(unitCode, asset_version);
        if (unitPrefab != null)
        {
            GameObject unitObject = Instantiate(unitPrefab) as GameObject;

            PrepareForGuiRenderer(unitObject, in_logicMapObject, in_isUnit);

            renderer.SetObjectToRender(unitObject);
        }
    }

    /// <summary>
    /// Building variant: the prefab key is the code with builderSuffix appended directly, with no
    /// separator. Otherwise it matches the unit overload, including doing nothing when no prefab is
    /// found.
    /// </summary>
    public static void SetModelToRenderer(UIRenderer3D renderer, MapObject in_logicMapObject, Boolean in_isUnit, string code, string asset_version, string builderSuffix)
    {
        GameObject buildingPrefab = ResourcesManager.FindPrefabForObject(code + builderSuffix, asset_version);
        if (buildingPrefab != null)
        {
            GameObject buildingObject = Instantiate(buildingPrefab) as GameObject;

            PrepareForGuiRenderer(buildingObject, in_logicMapObject, in_isUnit);

            renderer.SetObjectToRender(buildingObject);
        }
    }

    /// <summary>
    /// Configures a freshly instantiated map model for display in a UI renderer, and ignores a null
    /// object. The steps run in order: best-look LOD, optional looping default animation, hiding
    /// marked transforms, GUI setup of effects, disabling the damage view, and flagging the shield
    /// controller.
    /// </summary>
    public static void PrepareForGuiRenderer(GameObject obj, MapObject in_mapObject, Boolean in_isUnit)
    {
        if (obj != null)
        {
            LODScript l_LODs = obj.GetComponent<LODScript>();
            if(l_LODs != null)
            {
                l_LODs.SwitchToBestLookLOD();
            }

            // Units play their default animation unless told otherwise. A UIRenderer3DConfig whose
            // OverrideSetupDefaultAnimation is set replaces that choice either way; for example, a
            // non-unit whose config has NeedPlayDefaultAnimation true will animate.
            bool needPlayDefaultAnimation = in_isUnit;

            var renderConfig = obj.GetComponent<UIRenderer3DConfig>();
            if (renderConfig != null && renderConfig.OverrideSetupDefaultAnimation)
                needPlayDefaultAnimation = renderConfig.NeedPlayDefaultAnimation;

            if (needPlayDefaultAnimation)
            {
                PlayDefaultAnimation(obj, true );
            }

            var hideTransformsComponent = obj.GetComponent<PureRendererModelHideTransforms>();
            if (hideTransformsComponent != null)
                hideTransformsComponent.SetVisibility(false);

            // Only one animation setup runs: EffectsControllerBase takes priority, and
            // HyperionAnimationController is consulted only when the former is absent.
            EffectsControllerBase effController = obj.GetComponent<EffectsControllerBase>();
            if (effController != null)
            {
                EffectsControllerBaseHelper.OnGUISetup(effController, in_mapObject);
            }
            else
            {
                HyperionAnimationController hypAnimationController = obj.GetComponent<HyperionAnimationController>();
                if (hypAnimationController != null)
                {
                    hypAnimationController.OnGUISetup(in_mapObject);
                }
            }

            // Disabling rather than destroying keeps the component on the model while it stops
            // receiving Unity update callbacks.
            UniversalDamageViewControllerBase damageController = obj.GetComponent<UniversalDamageViewControllerBase>();
            if (damageController != null)
            {
                damageController.enabled = false;
            }

            // The search includes inactive children, so a shield that starts hidden is still
            // flagged; only the first match found is changed.
            FireballViewController shieldController = obj.GetComponentInChildren<FireballViewController>(true);
            if (shieldController != null)
                shieldController.isRenderer3D = true;
        }
    }

    /// <summary>
    /// Loops the default clip of the legacy Animation on ObjectPropertiesCommon.BasicTransform, not
    /// on obj itself; any missing link in that chain makes it a no-op. It also switches the LOD, so
    /// when called from PrepareForGuiRenderer the switch runs twice.
    /// </summary>
    public static void PlayDefaultAnimation(GameObject obj, bool in_usePureAnimation )
    {
        LODScript l_LODs = obj.GetComponent<LODScript>();
        if(l_LODs != null)
        {
            l_LODs.SwitchToBestLookLOD();
        }
        ObjectPropertiesCommon opc = obj.GetComponent<ObjectPropertiesCommon>();
        if(opc != null && opc.BasicTransform != null)
        {
            Animation anim = opc.BasicTransform.GetComponent<Animation>();
            if(anim != null && anim.clip != null)
            {
                SetLoopAnimationAndPlay(anim, in_usePureAnimation);
            }
        }
    }

    /// <summary>
    /// The indexer returns the AnimationState for the default clip's name and is null when that
    /// clip is not registered in the component, so both the clip and its state must exist before
    /// anything changes. The wrap mode is set before Play, so the clip loops from its first run.
    /// </summary>
    public static void SetLoopAnimationAndPlay(Animation inout_animation, bool in_usePureAnimation )
    {
        if(inout_animation == null || inout_animation.clip == null)
        {
            return;
        }
        string l_clipName = inout_animation.clip.name;

        if(inout_animation[l_clipName] == null)
        {
            return;
        }
    
        inout_animation[l_clipName].wrapMode = WrapMode.Loop;
        inout_animation.Play(l_clipName);
    
        // With in_usePureAnimation, an AnimationEx is attached to the animation's GameObject at
        // most once, and an existing one is left as is.
        if( in_usePureAnimation )
        {
            GameObject ownerGO = inout_animation.gameObject;
            AnimationEx aex = ownerGO.GetComponent<AnimationEx>();
            if ( aex == null )
            {
                ownerGO.AddComponent<AnimationEx>();
            }
        }
    }

    /// <summary>
    /// Checks the sender's own GameObject first, then its parent chain through
    /// GetComponentInParent. A null sender, or no match anywhere, yields null.
    /// </summary>
    public static T FindParentObject<T>( Behaviour sender ) where T: Component
    {
        if (sender == null)
        {
            return null;
        }
        T instance = sender.gameObject.GetComponent<T>();
        if ( instance != null )
        {
            return instance;
        }
        return sender.GetComponentInParent<T>();
    }

    /// <summary>
    /// Recurses depth-first, so every descendant, not just direct children, ends up on the layer;
    /// the recursion goes as deep as the hierarchy.
    /// </summary>
    public static void SetLayer(int layer, GameObject _gameObject)
    {
        _gameObject.layer = layer;
        for (int i = 0; i < _gameObject.transform.childCount; i++)
        {
            Transform child = _gameObject.transform.GetChild(i);
            child.gameObject.layer = layer;
            SetLayer(layer, child.gameObject);
        }
    }

    /// <summary>
    /// Picks by crystal grade suffix: each _fr type gives small, _sh gives middle, _cr gives
    /// bigIcon and statue_booster gives boost. Any other value, such as none, gives default(T),
    /// which is null for reference types.
    /// </summary>
    public static T ChooseCrystalObject<T>(CrystalType type, T small, T middle, T bigIcon, T boost)
    {
        switch (type)
        {
            case CrystalType.entity_fr:
            case CrystalType.shadow_fr:
            case CrystalType.spirit_fr:
            case CrystalType.impulse_fr:
                return small;
            case CrystalType.entity_sh:
            case CrystalType.shadow_sh:
            case CrystalType.spirit_sh:
            case CrystalType.impulse_sh:
                return middle;
            case CrystalType.entity_cr:
            case CrystalType.shadow_cr:
            case CrystalType.spirit_cr:
            case CrystalType.impulse_cr:
                return bigIcon;
            case CrystalType.statue_booster:
                return boost;
            default: return default(T);
        }
    }

    /// <summary>
    /// Resolves the sprite name through the given table, or through
    /// GlobalConstants.UICrystallsIconsDefault when the table is null. A type missing from the
    /// table, or mapped to an empty name, returns false without touching the image. Otherwise the
    /// result is whatever the atlas list reports, with no custom pivot.
    /// </summary>
    public static bool SetupImageToCrystalIcon( CrystalType type, Image target, Dictionary<CrystalType, UIIconValueCostCounter.IconSetup> iconsSetup = null, bool resizeTargetByNativeSize = true )
    {
        if(iconsSetup == null)
        {
            iconsSetup = GlobalConstants.UICrystallsIconsDefault;
        }
        string iconName = !iconsSetup.ContainsKey(type) ? String.Empty : iconsSetup[type].IconName;

        if ( string.IsNullOrEmpty(iconName) )
        {
            return false;
        }
        
        if (MonoSingleton<App>.get.AtlasesList.SetupImage(iconName, target, resizeTargetByNativeSize, false ))
            return true;

        return false;
    }

    /// <summary>
    /// Resource counterpart of SetupImageToCrystalIcon, with the same lookup and failure rules,
    /// except that it always resizes the image to native size.
    /// </summary>
    public static bool SetupImageToResourceIcon(ResourceType type, Image target, Dictionary<ResourceType, UIIconValueCostCounter.IconSetup> iconsSetup = null)
    {
        if (iconsSetup == null)
        {
            iconsSetup = GlobalConstants.UIResourcesIconsDefault;
        }
        string iconName = !iconsSetup.ContainsKey(type) ? String.Empty : iconsSetup[type].IconName;

        if (string.IsNullOrEmpty(iconName))
        {
            return false;
        }

        if (MonoSingleton<App>.get.AtlasesList.SetupImage(iconName, target, true, false))
            return true;

        return false;
    }

    /// <summary>
    /// Passes straight through to the app's atlas list and returns its success flag; by default it
    /// neither resizes nor applies a custom pivot.
    /// </summary>
    public static bool SetImageFromAtlas( Image target, string iconId, bool resizeTargetByNativeSize = false, bool applyCustomPivot = false )
    {
        return MonoSingleton<App>.get.AtlasesList.SetupImage(iconId, target, resizeTargetByNativeSize, applyCustomPivot);
    }

    /// <summary>
    /// Each target is optional and handled independently. The text style is applied whether gray is
    /// true or false, so the caller passes the style that matches the state.
    /// </summary>
    public static void ControlButtonGrayscale( FX_Btn target, FxText targetText, FxFontStyle textStyle, bool gray )
    {
        if ( target != null )
        {
            target.SetGrayScale( gray );
        }

        if (targetText != null)
            targetText.FxFontStyle = textStyle;
    }

    /// <summary>
    /// Null or empty input gives none without parsing. Enum.Parse is case-sensitive here and throws
    /// for unknown names; the exception is logged and none is returned, so callers see an
    /// unrecognised string and an empty one the same way. A numeric string parses to that value
    /// even when no named member has it.
    /// </summary>
    public static CrystalType ConvertStringToCrystalType( string value )
    {
        try
        {
            return string.IsNullOrEmpty(value) ? CrystalType.none : (CrystalType)Enum.Parse(typeof(CrystalType), value);
        }
        catch (Exception e)
        {
            zalleZo.Error(e);
        }

        return CrystalType.none;
    }

    /// <summary>
    /// Because of the cast to MonoBehaviour, a T that is not a MonoBehaviour, such as a built-in
    /// renderer or collider, is left untouched, as is a missing component.
    /// </summary>
    public static void DisableComponent<T>(GameObject go) where T:Component
    {
        MonoBehaviour monoBehavior = go.GetComponent<T>() as MonoBehaviour;
        if (monoBehavior != null)
            monoBehavior.enabled = false;
    }

    /// <summary>
    /// Uses the same lookup and MonoBehaviour-only rule as DisableComponent, but sets enabled to
    /// the given value.
    /// </summary>
    public static void SetEnableValueForComponent<T>(GameObject go, bool enabled) where T:Component
    {
        MonoBehaviour monoBehavior = go.GetComponent<T>() as MonoBehaviour;
        if (monoBehavior != null)
            monoBehavior.enabled = enabled;
    }

    /// <summary>
    /// Get-or-add: returns the existing T when there is one, so repeated calls never stack
    /// duplicates.
    /// </summary>
    public static T AddComponent<T>(GameObject go) where T : Component
    {
        T component = go.GetComponent<T>();
        if (component == null)
            component = go.AddComponent<T>(); ;
        return component;
    }

    /// <summary>
    /// Creates a named GameObject carrying the graphic and parents it with worldPositionStays
    /// false, so its local values are kept. It then zeroes the local position and places the object
    /// at siblingIndex, which sets its draw order among the parent's children.
    /// </summary>
    public static T CreateChildMaskableGraphic<T>(Transform parent, string in_name, int siblingIndex) where T : MaskableGraphic
    {
        T item = null;

        item = (new GameObject(in_name)).AddComponent<T>();
        item.rectTransform.SetParent(parent, false);
        item.transform.localPosition = Vector3.zero;
        item.rectTransform.SetSiblingIndex(siblingIndex);

        return item;
    }

    /// <summary>
    /// Scales a vector from GUI units to pixels. Above a ratio of 1.5 the scale is height over 640;
    /// otherwise it is width over 960. For example, on 1920x1080 the ratio is about 1.78, the scale
    /// is 1080/640 = 1.6875, and (100, 50) becomes (168.75, 84.375). On 1024x768 the ratio is 1.33
    /// and the scale is 1024/960.
    /// </summary>
    public static Vector2 ConvertGuiResolutionToRealResolution(Vector2 in_guiResolution)
    {
        int screenWidth = Screen.width;
        int screenHeight = Screen.height;
        float screenRatio = (float)screenWidth / (float)screenHeight;
        float guiScale = 1.0f;
        if (screenRatio > 1.5f)
        {
            guiScale = screenHeight / 640.0f;
        }
        else
        {
            guiScale = screenWidth / 960.0f;
        }

        return in_guiResolution  * guiScale;
    }

    public static Vector2 ConvertRealResolutionToGuiResolution(Vector2 realResolution)
    {
        int screenWidth = Screen.width;
        int screenHeight = Screen.height;
        float screenRatio = (float)screenWidth / (float)screenHeight;
        float guiScale = 1.0f;
        if (screenRatio > 1.5f)
        {
            // The scale comes from the screen and the vector is divided by it, so this is the
            // inverse of the method above.
            guiScale = screenHeight / 640.0f;
        }
        else
        {
            guiScale = screenWidth / 960.0f;
        }

        // On 1920x1080 again, (168.75, 84.375) divided by 1.6875 gives back (100, 50).
        return realResolution / guiScale;
    }

    /// <summary>
    /// Leaves the text unchanged when the target is missing or the value is null or empty, so an
    /// empty string never clears a label. Otherwise it writes val as is or through ToDigitNumber.
    /// </summary>
    public static void ControlFormatedDigitsText( FxText ps, string val, bool ToDigitNumber )
    {
        if (ps == null)
            return;

        if ( string.IsNullOrEmpty( val ) )
            return;

        ps.text = !ToDigitNumber ? val : val.ToDigitNumber();
    }

    /// <summary>
    /// Expresses the screen size in GUI units: one side is pinned to 960 or 640 and the other
    /// follows the aspect ratio, matching the scale in the converters above. For example, 1920x1080
    /// gives about 1137.8x640 (1920/1.6875), and 1024x768 gives 960x720. A ratio of exactly 1.5
    /// takes the width-pinned side here and in the converters.
    /// </summary>
    public static Vector2 GetNormalizedScreenSize()
    {
        float screen_ratio = (float)Screen.width / (float)Screen.height;
        bool is_hor_size_have_norm_value = screen_ratio <= 1.5f;
        float norm_screen_width = is_hor_size_have_norm_value ? 960f :
                                                                640f * screen_ratio;
        float norm_screen_height = is_hor_size_have_norm_value ? 960f / screen_ratio :
                                                                 640f;
        return new Vector2(norm_screen_width, norm_screen_height);
    }

    /// <summary>
    /// Instantiates at the world origin with no rotation and returns the T on the root object only,
    /// without searching children. Returns null when instantiation yields no GameObject or the root
    /// lacks T.
    /// </summary>
    public static T InstantiateItem<T>(GameObject prefab) where T : Component
    {
        var go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
        if (go == null)
            return null;

        var view = go.GetComponent<T>();

        return view;
    }

    /// <summary>
    /// Turns off raycastTarget on every MaskableGraphic on go and its descendants, inactive ones
    /// included, so they stop receiving pointer events. A null go is ignored, and any exception is
    /// logged instead of thrown.
    /// </summary>
    public static void SwitchOffRaycastTarget(GameObject go)
    {
        try
        {
            if(go == null)
                return;

            List<MaskableGraphic> components = new List<MaskableGraphic>();
            components.AddRange(go.GetComponents<MaskableGraphic>());
            components.AddRange(go.GetComponentsInChildren<MaskableGraphic>(true));

            foreach (MaskableGraphic mg in components)
                mg.raycastTarget = false;
        }
        catch (Exception ex )
        {
            zalleZo.Error("FormUtility", "SwitchOffRaycastTarget -> Exeption: " + ex.ToString() );
        }
    }
}

public static class CanvasExtensions
{
    /// <summary>
    /// Projects a world point through the camera, using Camera.main when none is given, and maps
    /// viewport 0..1 across the canvas RectTransform's sizeDelta with the origin at the canvas
    /// centre. For example, on a 1000x500 canvas, viewport (0.5, 0.5) gives (0, 0) and (1, 1) gives
    /// (500, 250). The viewport depth is discarded.
    /// </summary>
    public static Vector2 WorldToCanvas(this Canvas canvas, Vector3 world_position, Camera camera = null)
    {
        if (camera == null)
            camera = Camera.main;

        var viewport_position = camera.WorldToViewportPoint(world_position);
        var canvas_rect = canvas.GetComponent<RectTransform>();

        return new Vector2(viewport_position.x * canvas_rect.sizeDelta.x - canvas_rect.sizeDelta.x * 0.5f, viewport_position.y * canvas_rect.sizeDelta.y - canvas_rect.sizeDelta.y * 0.5f);
    }
}
