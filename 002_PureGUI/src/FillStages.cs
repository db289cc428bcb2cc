/*
 * Drives fill-level visuals for three kinds of building from an integer percent. The reactor's
 * shader fill begins at a fixed offset, and an extra stage appears at full. The collector also
 * raises a top plate and squashes an inner object. The mana store passes the fill and its height
 * bounds to its shader. Each method reads FillingStages by fixed index, and returns early when a
 * stage at that index is null or the first stage has no MeshRenderer.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FillStages : MonoBehaviour {
    public bool IsShaderUranReactorFillLevel;
    public int UranReactorOffsetDivisions;

    public bool IsShaderUranCollectorFillLevel;

    public bool UseHeights;
    public bool UsePercentOnly;

    public float MaxHeight;
    public float MinHeight;
    public Transform[] FillingStages;

    public bool IsShaderManaStorageFillLevel;

    public void UranReactorFillLevel(int in_fillPercent) {
        // Index 0 must hold the object whose material carries the fill level; the reactor also
        // reads index 1, and the collector reads indices 1 and 2.
        Transform fillObjectTransform = FillingStages[0];
        if(fillObjectTransform == null) {
            return; //not filling
        }

        GameObject fillObject = fillObjectTransform.gameObject;
        if(fillObject == null) {
            return; //not filling
        }

        MeshRenderer changingMaterialMeshRenderer = fillObject.GetComponent<MeshRenderer>();
        if(changingMaterialMeshRenderer == null) {
            return; // not filling
        }

        // Reading .material gives this renderer its own instance, so the fill level does not
        // change other objects that use the same material.
        Material changingMaterial = changingMaterialMeshRenderer.material;

        // creating fill level
        float oneOffsetStep = 0.125f; 
        // The fill moves in eighths: the first UranReactorOffsetDivisions eighths are always
        // filled and the percent is spread over the rest; e.g. with 2 divisions at 50 percent,
        // 0.25 + 6 * 0.125 * 0.5 = 0.625.
        int count = 8 - UranReactorOffsetDivisions; 
        float initialOffset = UranReactorOffsetDivisions * oneOffsetStep;
        float fill = count * oneOffsetStep * in_fillPercent * 0.01f;
        float fillLevel = initialOffset + fill;

        changingMaterial.SetFloat(ShaderPropertyIDHolder.FillLevel, fillLevel);

        // creating energy balls
        fillObjectTransform = FillingStages[1];
        if(fillObjectTransform == null) {
            return; // not filling
        }

        fillObject = fillObjectTransform.gameObject;
        if(fillObject == null) {
            return; // not filling
        }

        // The second stage is shown only at 100 percent or more.
        fillObject.SetActive(in_fillPercent >= 100);
    }

    public void UranCollectorFillLevel(int in_fillPercent) {
        Transform fillObjectTransform = FillingStages[0];
        if (fillObjectTransform == null) {
            return; //not filling
        }

        GameObject fillObject = fillObjectTransform.gameObject;
        if (fillObject == null) {
            return; //not filling
        }

        MeshRenderer changingMaterialMeshRenderer = fillObject.GetComponent<MeshRenderer>();
        if (changingMaterialMeshRenderer == null) {
            return; // not filling
        }

        Material changingMaterial = changingMaterialMeshRenderer.material;

        // creating fill level
        float fillLevel = in_fillPercent * 0.01f;

        changingMaterial.SetFloat(ShaderPropertyIDHolder.FillLevel, fillLevel);

        // creating heights

        // top plate
        fillObjectTransform = FillingStages[1];
        if (fillObjectTransform == null) {
            return; // not filling
        }

        fillObject = fillObjectTransform.gameObject;
        if (fillObject == null) {
            return; // not filling
        }

        Vector3 newPosition = fillObject.transform.localPosition;
        // The top plate rises to MaxHeight when full; e.g. MaxHeight 2 at 50 percent places it at
        // local y 1.
        newPosition.y = MaxHeight * fillLevel;
        fillObject.transform.localPosition = newPosition;

        // silver uran object
        fillObjectTransform = FillingStages[2];
        if (fillObjectTransform == null) {
            return; // not filling
        }

        fillObject = fillObjectTransform.gameObject;
        if (fillObject == null) {
            return; // not filling
        }

        Vector3 newHeight = fillObject.transform.localScale;
        // The inner object's vertical scale shrinks as the fill rises, from 1 + MinHeight when
        // empty to MinHeight when full; e.g. MinHeight 0.2 at 50 percent gives 0.7.
        newHeight.y = 1.0f + MinHeight - fillLevel;
        fillObject.transform.localScale = newHeight;
    }

    public void ManaStorageFillLevel(int in_fillPercent) {
        Transform fillObjectTransform = FillingStages[0];
        if (fillObjectTransform == null) {
            return; // No mana
        }

        GameObject fillObject = fillObjectTransform.gameObject;
        if (fillObject == null) {
            return; // No mana
        }

        MeshRenderer changingMaterialMeshRenderer = fillObject.GetComponent<MeshRenderer>();
        if (changingMaterialMeshRenderer == null) {
            return; // No mana
        }

        Material changingMaterial = changingMaterialMeshRenderer.material;

        float fillLevel = in_fillPercent * 0.01f;

        changingMaterial.SetFloat(ShaderPropertyIDHolder.FillLevel, fillLevel);
        // The height bounds go to the shader along with the fill, so the shader works out the
        // surface height itself.
        changingMaterial.SetFloat(ShaderPropertyIDHolder.MinHeight, MinHeight);
        changingMaterial.SetFloat(ShaderPropertyIDHolder.MaxHeight, MaxHeight);
    }
}
