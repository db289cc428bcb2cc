/*
 * Drives an inner and an outer ring that show a selection's radii, and callers set each ring's
 * color, fade, scale or visibility by ring type. TryInit runs lazily from SetColor and SetScale.
 * It checks that both transforms, both renderers and both non-empty curves are assigned. If
 * anything is missing, those two methods silently do nothing. SetActive and
 * SetActiveForAllElements skip that check and toggle the ring objects directly.
 */
using UnityEngine;

public class ObjectSelectionViewController : MonoBehaviour {
	public GameObject MaxRadiusObj;
	public GameObject MinRadiusObj;
	public AnimationCurve MaxRadiusCurve;
	public AnimationCurve MinRadiusCurve;

	public Color InearRadiusColor;
	public Color OuterRadiusColor;
	public Color RepairRaduisColor;

	public Transform InearRadiusTransform;
	public Transform OuterRadiusTransform;

	public Renderer InearRadiusRenderer;
	public Renderer OuterRadiusRenderer;

	private bool m_isInited = false;
	private bool m_setupIsValid = false;

	public enum RING_TYPE_ENUM
	{
		INEAR,
		OUTER,
		REPAIR
	}

	private bool m_isRepair = false;

	public bool IsRepair
	{
		get { return m_isRepair; }
		set { m_isRepair = value; }
	}

	private float m_minDiameter;

	public float MinDiameter 
	{
		set{m_minDiameter = value;}    
		get{return m_minDiameter;}    
	}
	
	private float m_maxDiameter;
	public float MaxDiameter 
	{
		set{m_maxDiameter = value;}    
		get{return m_maxDiameter;}    
	}

	private MaterialPropertyBlock m_matPropBlock;

	public void TryInit()
	{
		if (m_isInited)
		{
			return;
		}
		// The init flag is set before validation, so the check runs only once and later
		// assignments of references do not revalidate.
		m_isInited = true;
		m_setupIsValid = true;
		if (InearRadiusTransform == null || OuterRadiusTransform == null
		    || InearRadiusRenderer == null || OuterRadiusRenderer == null
		    || MaxRadiusCurve == null || MaxRadiusCurve.length == 0
		    || MinRadiusCurve == null || MinRadiusCurve.length == 0)
		{
			m_setupIsValid = false;
		}
		else
		{
			m_matPropBlock = new MaterialPropertyBlock();
		}
	}

	public void SetColor(ref Color in_color, RING_TYPE_ENUM is_ringType)
	{
		TryInit();
		if (!m_setupIsValid)
		{
			return;
		}
		// One property block is shared by both renderers; each call overwrites its Color and
		// pushes it to a single renderer.
		MaterialPropertyBlock matPropBlock = m_matPropBlock;
		Renderer renderer = null;
		switch (is_ringType)
		{
		case RING_TYPE_ENUM.INEAR:
			renderer = InearRadiusRenderer;
			break;

		case RING_TYPE_ENUM.OUTER:
			renderer = OuterRadiusRenderer;
			break;
		// REPAIR has no renderer of its own and recolors the outer ring.
		case RING_TYPE_ENUM.REPAIR:
			renderer = OuterRadiusRenderer;
			break;
		}
		if (renderer != null)
		{
			matPropBlock.SetColor(ShaderPropertyIDHolder.Color, in_color);
			renderer.SetPropertyBlock(matPropBlock);
		}
	}

	public void SetLerpColor(float in_float, RING_TYPE_ENUM is_ringType)
	{
		Color color = Color.white;

		switch (is_ringType)
		{
		case RING_TYPE_ENUM.INEAR:
			color = InearRadiusColor;
			break;
		
		case RING_TYPE_ENUM.OUTER:
			color = OuterRadiusColor;
			break;

		case RING_TYPE_ENUM.REPAIR:
			color = RepairRaduisColor;
			break;
		}

		// The fade scales only alpha: OuterRadiusColor with alpha 1 and in_float 0.25 ends at
		// alpha 0.25.
		color.a = color.a * in_float;
		SetColor(ref color, is_ringType);
	}

	public void SetActive(bool in_active, RING_TYPE_ENUM is_ringType)
	{
		// REPAIR matches no case here, so it toggles nothing.
		switch (is_ringType)
		{
		case RING_TYPE_ENUM.INEAR:
			MinRadiusObj.SetActive(in_active);
			break;
		
		case RING_TYPE_ENUM.OUTER:
			MaxRadiusObj.SetActive(in_active);
			break;
		}
	}

	public void SetScale(float in_scale, RING_TYPE_ENUM is_ringType)
	{
		TryInit();
		if (!m_setupIsValid)
		{
			return;
		}
		// Y is fixed at 0.01 to keep the ring flat, and in_scale sets X and Z; REPAIR matches no
		// case and changes nothing.
		Vector3 newScale = new Vector3(in_scale, 0.01f, in_scale);
		switch (is_ringType)
		{
		case RING_TYPE_ENUM.INEAR:
			InearRadiusTransform.localScale = newScale;
			break;

		case RING_TYPE_ENUM.OUTER:
			OuterRadiusTransform.localScale = newScale;
			break;
		}
	}

	public void SetActiveForAllElements(bool in_active)
	{
		MinRadiusObj.SetActive(in_active);
		MaxRadiusObj.SetActive(in_active);
	}
}
