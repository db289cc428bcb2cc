/*
 * Reactor view hooks. When the map object is lifted, animation checks are turned off and every
 * clip on both its basic and regular animation components is stopped and reset; lowering it turns
 * the checks back on. During GUI setup the material of the first fill stage gets a full fill
 * level.
 */
using UnityEngine;

public class UranReactorViewController : EffectsControllerBase
{
    public override void OnLiftImpl(MapObject in_mapObject, bool in_isLiftUp)
    {
        if (in_mapObject == null)
            return;

        if (in_isLiftUp)
        {
            in_mapObject.CheckAnimationAllowed = false;

            if (in_mapObject.BasicAnimationItem != null)
            {
                in_mapObject.BasicAnimationItem.Stop();                
                // Each state is reset through its clip, so lifting does not leave the object
                // frozen partway through a clip.
                foreach (AnimationState i in in_mapObject.BasicAnimationItem)
                {
                    MapObject.ResetAnimationClipByName(in_mapObject.BasicAnimationItem, i.clip, false);
                }
            }

            if (in_mapObject.AnimationItem != null)
            {
                in_mapObject.AnimationItem.Stop();                
                foreach (AnimationState i in in_mapObject.AnimationItem)
                {
                    MapObject.ResetAnimationClipByName(in_mapObject.AnimationItem, i.clip, false);
                }
            }
        }
        else
        {
            in_mapObject.CheckAnimationAllowed = true;
        }
    }

    /// <summary>
    /// Walks ObjectPropertiesCommon, its BasicTransform, FillStages and the first stage's
    /// MeshRenderer, and returns silently at the first missing link. FillingStages must hold at
    /// least one entry.
    /// </summary>
    public void SetShaderParametersFullFillLevel( MapObject in_mapObject )
    {
        ObjectPropertiesCommon propertiesCommon = this.GetComponent<ObjectPropertiesCommon>();
        if (propertiesCommon == null)
            return;
        Transform basicTransform = propertiesCommon.BasicTransform;
        if (basicTransform == null)
            return;
        FillStages fillStagesComponent = basicTransform.gameObject.GetComponent<FillStages>();
        if (fillStagesComponent == null)
            return;
        GameObject fillingStagesFirstObj = fillStagesComponent.FillingStages[0].gameObject;
        if (fillingStagesFirstObj == null)
            return;

        MeshRenderer rendererComponent = fillingStagesFirstObj.GetComponent<MeshRenderer>();
        if (rendererComponent == null)
            return;
        // Reading .material gives this renderer its own material instance, so other objects that
        // share the asset keep their fill level.
        Material m = rendererComponent.material;
        if (m == null)
            return;

        m.SetFloat(ShaderPropertyIDHolder.FillLevel, 1f);
    }

    public override void OnGUISetupImpl(MapObject in_logicMapObject)
    {
        SetShaderParametersFullFillLevel(in_logicMapObject);
    }
}
