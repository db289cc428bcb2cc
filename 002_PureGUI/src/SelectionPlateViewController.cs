/*
 * Sizes and tints a selection grid plate through one per-instance MaterialPropertyBlock, leaving
 * the shared material asset untouched. The scale call stretches the grid to the selection's
 * dimensions and sets matching texture tiling. The color call picks the preset grid color or red,
 * with alpha scaled from the material's original alpha. Both calls write into the same block, so
 * each application also keeps the other's last values.
 */
using UnityEngine;

public class SelectionPlateViewController : MonoBehaviour
{
    public Transform GridTransform;
    public Renderer Renderer;

    private float m_startAlpha = 0f;
    private bool m_needStoreStartAlpha = true;

    private MaterialPropertyBlock m_newMatPropBlock = null;

    #region API
    public void SetupGridSelectionScale(SelectionData in_selectionData)
    {
        SetupGridSelectionScaleImpl(in_selectionData);
    }

    public void SetupColorForSelectionGridPrefab(bool in_red, float in_opacity)
    {
        SetupColorForSelectionGridPrefabImpl(in_red, in_opacity);
    }
	#endregion

    private void SetupGridSelectionScaleImpl(SelectionData in_selectionData)
    {
        float uTiling;
        float vTiling;

        Vector2 dimentions = in_selectionData.Dimension;
        uTiling = dimentions.x;
        vTiling = dimentions.y;

        // Y scale 0.01 keeps the plate flat; a dimension of (3, 2) gives scale (3, 0.01, 2) and
        // tiling 3 by 2, so each grid cell keeps one texture repeat.
        GridTransform.localScale = new Vector3(uTiling, 0.01f, vTiling);

        TryInitMatPropBlock();
        m_newMatPropBlock.SetVector(ShaderPropertyIDHolder.MainTextureUV, new Vector4(uTiling, vTiling, 0f, 0f));
        Renderer.SetPropertyBlock(m_newMatPropBlock);
    }

    public void SetupColorForSelectionGridPrefabImpl(bool red, float in_opacity)
    {
        // The material's alpha is captured once, so repeated calls scale from the original rather
        // than compounding: material alpha 0.5 with opacity 0.4 always gives 0.2.
        if (m_needStoreStartAlpha)
        {
            m_needStoreStartAlpha = false;
            m_startAlpha = Renderer.sharedMaterial.color.a;
        }

        float newOpacity = m_startAlpha * in_opacity;

        TryInitMatPropBlock();

        Color tmp;
        if (!red)
        {
            tmp = new Color(GlobalConstants.COLOR_FOR_SELECTION_GRID.r, GlobalConstants.COLOR_FOR_SELECTION_GRID.g, GlobalConstants.COLOR_FOR_SELECTION_GRID.b, newOpacity);
        }
        else
        {
            tmp = new Color(1f, 0f, 0f, newOpacity);
        }

        m_newMatPropBlock.SetColor(ShaderPropertyIDHolder.Color, tmp);
        Renderer.SetPropertyBlock(m_newMatPropBlock);
    }

    #region INTERNAL LOGIC
    /// <summary>
    /// Creates the block on first use; both setup methods call this before writing to it.
    /// </summary>
    private void TryInitMatPropBlock()
    {
        if (m_newMatPropBlock == null)
            if (m_newMatPropBlock == null)
                m_newMatPropBlock = new MaterialPropertyBlock();
    }
	#endregion 
}
