/*
 * Pulls a set of objects into spirals around this object. ApplyDestroyEffectToObjects records each
 * object with its distance and gives it a first phase whose length grows with that distance. While
 * active, Update calls UpdateDestroy each frame, which moves a shared base point along a spiral.
 * In phase 1 each object moves between its saved position and that point. In phase 2 it rides a
 * local spiral around the point for the destroy time. Objects that become inactive are dropped
 * from the list, and disabling the component stops the effect and clears the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpecialDestroyToTargets : MonoBehaviour 
{
	/// <summary>
	/// Converted to seconds once in Init, which runs only on the first enable.
	/// </summary>
	public int DestroyTimeInMS = 1000;
	private float m_DestroyTimeInSec;
	
	/// <summary>
	/// Range for each object's first-phase duration, mapped from its distance relative to the
	/// farthest object.
	/// </summary>
	public float Min_MagnetTimeInSec = 0.2f;
	public float Max_MagnetTimeInSec = 0.5f;
	
	public float BaseSpiral_NumberTurns = 1f;
	public float BaseSpiral_Radius = 2f;
	public float LocalSpiral_NumberTurns = 1f;
	public float LocalSpiral_Radius = 2f;
	public float LocalSpiral_Height = 20f;
	/// <summary>
	/// Yaw scale for phase 2; zero leaves the objects' rotation unchanged.
	/// </summary>
	public float LocalRotateUnit;
	
	private AnimationControllerValue m_AnimationValue1;
	private AnimationControllerSpiralUniform m_BaseSpiralAnimationController;
	public AnimationCurve BaseSpiral_CurveRadius;
	
	public AnimationControllerSpiralUniform m_LocalSpiralAnimationController;
	public AnimationCurve LocalSpiral_CurveRadius;
	public AnimationCurve LocalSpiral_CurveTurns;
	public AnimationCurve LocalSpiral_CurveDistance;
	
	private bool isInit = false;
	/// <summary>
	/// Set by ApplyDestroyEffectToObjects and cleared on disable; Update runs the animation only
	/// while it and isInit are true.
	/// </summary>
	private bool isDestroy = false;
	
	private List<UnitDestroy> m_DestroyStructList;
	private class UnitDestroy
	{
		public GameObject unitDestroy;
		public AnimationControllerValue animationValue;
		public int animationPhase;
		public Vector3 savePos;
		public float distToMine;
	}

	private void OnEnable()
	{
		if(!isInit)
		{
			Init();
		}else
		{
			// Later enables only rewind the base animation; Init does not run again, so inspector
			// changes made after the first enable are not picked up.
			m_AnimationValue1.Reset(0f);
		}
	}
	
	private void OnDisable()
	{
		isDestroy = false;
		if(m_DestroyStructList != null)
			m_DestroyStructList.Clear();
	}

	private void Update()
	{
		if(isInit && isDestroy)
		{
			UpdateDestroy();
		}
	}
	
	private void Init()
	{
		// 1000 ms becomes 1 s; the same duration drives the base spiral and each object's phase 2.
		m_DestroyTimeInSec = DestroyTimeInMS/1000f;
		
		m_AnimationValue1 = new AnimationControllerValue();
		m_AnimationValue1.ErrorThreshold = 0.1f;
		m_AnimationValue1.TimeSec = m_DestroyTimeInSec;
		m_AnimationValue1.StartValue = 0f;
		m_AnimationValue1.FinishValue = 1f;
		m_AnimationValue1.Init();
		
		m_BaseSpiralAnimationController = new AnimationControllerSpiralUniform();
		m_BaseSpiralAnimationController.CurveRadius = BaseSpiral_CurveRadius;
		m_BaseSpiralAnimationController.Radius = BaseSpiral_Radius;
		// The base spiral gets no turn or distance curves, only a radius curve, with distance
		// fixed at 1.
		m_BaseSpiralAnimationController.Distance = 1f;
		m_BaseSpiralAnimationController.Turns = BaseSpiral_NumberTurns;
		
		m_LocalSpiralAnimationController = new AnimationControllerSpiralUniform();
		m_LocalSpiralAnimationController.CurveRadius = LocalSpiral_CurveRadius;
		m_LocalSpiralAnimationController.CurveTurns = LocalSpiral_CurveTurns;
		m_LocalSpiralAnimationController.CurveDistance = LocalSpiral_CurveDistance;
		m_LocalSpiralAnimationController.Radius = LocalSpiral_Radius;
		m_LocalSpiralAnimationController.Distance = LocalSpiral_Height;
		m_LocalSpiralAnimationController.Turns = LocalSpiral_NumberTurns;
		
		isInit = true;
	}

    /// <summary>
    /// Reused each frame to collect entries for removal after the loop, since removing during the
    /// indexed loop would skip entries.
    /// </summary>
    private List<UnitDestroy> objectsCanBeRemoved = new List<UnitDestroy>();
	public void UpdateDestroy()
	{
		
		m_AnimationValue1.UpdateFunction_Sin_90();
		Vector3 BaseOffsetPos = m_BaseSpiralAnimationController.UpdateSpiral(m_AnimationValue1.CurrentValueLerpFromSin);
		// The spiral's x and y are laid onto the horizontal x/z plane, so the base point stays at
		// this object's height.
		Vector3 BasePos = new Vector3(BaseOffsetPos.x, 0f, BaseOffsetPos.y);

        objectsCanBeRemoved.Clear();
        for (int i = 0; i < m_DestroyStructList.Count; i++)
		{
			UnitDestroy UD = m_DestroyStructList[i];
			
			GameObject currentObject = UD.unitDestroy;
            // Deactivated objects stop being moved and are removed after the loop.
            if (!currentObject.activeSelf)
            {
                objectsCanBeRemoved.Add(UD);
                continue;
            }
			
			AnimationControllerValue currentAnimationValue = UD.animationValue;
			
			if(UD.animationPhase == 1)
			{
				bool isEnd = currentAnimationValue.UpdateFunction_Back_Sin_90();
				// Blends between the current base point and the object's saved position. The
				// object's value is set up to run from 1 to 0, where a weight of 1 is the saved
				// position.
				Vector3 tmpPos = Vector3.Lerp(this.gameObject.transform.position + BasePos, UD.savePos, currentAnimationValue.CurrentValueLerpFromSin);

				currentObject.transform.position = tmpPos;
				
				// The same value object is reused for phase 2, running 0 to 1 linearly over the
				// destroy time. Phase 2 then starts in this same frame, because its check follows
				// rather than being an else.
				if(isEnd)
				{
					currentAnimationValue.ErrorThreshold = 0.01f;
					currentAnimationValue.TimeSec = m_DestroyTimeInSec;
					currentAnimationValue.StartValue = 0f;
					currentAnimationValue.FinishValue = 1f;
					currentAnimationValue.Init();
				
					UD.animationPhase = 2;
				}
			}
			
			if(UD.animationPhase == 2)
			{
				bool isEnd = currentAnimationValue.UpdateFunctionLinear();
				Vector3 LocalPos = m_LocalSpiralAnimationController.UpdateSpiral(currentAnimationValue.CurrentNormalValue);
				// Swaps the spiral's y and z components before adding it to the base point.
				Vector3 LocalOffsetPos = new Vector3(LocalPos.x, LocalPos.z, LocalPos.y);
				
				currentObject.transform.position = this.gameObject.transform.position + BasePos + LocalOffsetPos;
				
				// Yaw is progress times LocalRotateUnit: progress 0.5 with a unit of 720 gives 360
				// before ClampAngle.
				if(LocalRotateUnit > 0f || LocalRotateUnit < 0f)
				{
					Vector3 eulerAngles = currentObject.transform.eulerAngles;
					eulerAngles.y = AnimationControllerValue.ClampAngle(currentAnimationValue.CurrentNormalValue*LocalRotateUnit);
					currentObject.transform.eulerAngles = eulerAngles;
				}
			}
		}

        for (int i = 0; i < objectsCanBeRemoved.Count; i++)
        {
            m_DestroyStructList.Remove(objectsCanBeRemoved[i]);
        }
	}
	
	public void ApplyDestroyEffectToObjects(List<GameObject> objects)
	{
		// A null or empty list is ignored and leaves any running effect as it is.
		if(objects == null || objects.Count == 0)
			return;
		
		// A new call replaces any objects still being animated.
		if(m_DestroyStructList != null)
		{
			m_DestroyStructList.Clear();
		}else
		{
			m_DestroyStructList = new List<UnitDestroy>();
		}
		
		// Starting above zero avoids dividing by zero when every object sits at this position; all
		// then get the minimum time. For distances 2 and 8 with a range of 0.2 to 0.5, the times
		// are 0.275 and 0.5.
		float MaxDist = 0.0001f;
		
		for(int i = 0; i < objects.Count; i++)
		{
			// Null entries are skipped and never enter the list.
			if(objects[i] == null)
				continue;
			
			UnitDestroy UD = new UnitDestroy();
			float dist = Vector3.Distance(this.gameObject.transform.position, objects[i].transform.position);
			UD.distToMine = dist;
			if(dist > MaxDist)
				MaxDist = dist;
			
			UD.unitDestroy = objects[i];
			UD.savePos = UD.unitDestroy.transform.position;
			m_DestroyStructList.Add(UD);
		}
		
		for(int i = 0; i < m_DestroyStructList.Count; i++)
		{
			UnitDestroy UD = m_DestroyStructList[i];
			
			float normDist = UD.distToMine/MaxDist;
			float currentLerpTimeValue = Mathf.Lerp(Min_MagnetTimeInSec, Max_MagnetTimeInSec, normDist);
			
			UD.animationValue = new AnimationControllerValue();
			UD.animationValue.ErrorThreshold = 0.1f;
			UD.animationValue.TimeSec = currentLerpTimeValue;
			UD.animationValue.StartValue = 1f;
			UD.animationValue.FinishValue = 0f;
			UD.animationValue.Init();
			// Every object starts in phase 1; isDestroy below lets Update begin moving them.
			UD.animationPhase = 1;
		}
		
		isDestroy = true;
	}
}
