/*
 * Two spiral path generators that place points around the z axis, with x and y from a radius times
 * the cosine and sine of an angle and z from a distance. AnimationControllerSpiral steps its own
 * state on each UpdateSpiral call after Init. AnimationControllerSpiralUniform keeps no state and
 * maps a normalized distance straight to a point. In both, a set *_Animation flag multiplies its
 * term by the matching *_Anim_Value.
 */
using UnityEngine;
using System;

public class AnimationControllerSpiral {

	public float CountSegments = 64;

	public float Distance = 10;
	public float ShapeDistorsion = 1;
	public float NumberTurnsConstant = 1;
	public float Radius = 1;

	public float ShapeFactor = 1;

 	public AnimationCurve CurveShape;
	public float ShapeOffset;
	
	public Boolean Distance_Animation;
	public Boolean ShapeDistorsion_Animation;
	public Boolean NumberTurns_Animation;
	public Boolean Radius_Animation;

	public AnimationCurve CurveDistortion;

	public float Distance_Anim_Value;
	public float ShapeDistorsion_Anim_Value;
	public float NumberTurns_Anim_Value;
	public float Radius_Anim_Value;


	public Vector3 CurrentPosition;
	public float f;

	public float CurrentSegment;
	private float currentPointPos;
	private float dtPos;

	public Boolean Complete;

	/// <summary>
	/// Must run before UpdateSpiral because it resets progress and derives the step size, which is
	/// 1/64 for 64 segments; without it dtPos stays zero and z never advances.
	/// </summary>
	public void Init ()
	{
		CurrentSegment = 0;
		f = 0;
		currentPointPos = 0;
		dtPos = 1.0f / CountSegments;
		Complete = false;
	}

   	public Boolean UpdateSpiral()
    {
        if (Complete) return true;

        // Each step is scaled by how far along the segments are, so progress accelerates: the
        // first call adds zero, and with 64 segments the total at completion is about 0.51.
        float speedCoeff = CurrentSegment / CountSegments;
        currentPointPos += dtPos * speedCoeff;
		
		// CurveShape and CurveDistortion are evaluated with no null check, so both must be
		// assigned.
		float bulCoeff = CurveShape.Evaluate(currentPointPos * ShapeFactor + ShapeOffset);

		float numberTurnsSumm = NumberTurnsConstant * CountSegments;
		
		if (NumberTurns_Animation)
			numberTurnsSumm += NumberTurns_Anim_Value * CountSegments;
		
		float curRadius = Radius * bulCoeff;
		
		if (Radius_Animation)
			curRadius *= Radius_Anim_Value;
		
		
		float distorsshion = CurveDistortion.Evaluate(currentPointPos) * ShapeDistorsion;
		
		if (ShapeDistorsion_Animation)
			distorsshion *= ShapeDistorsion_Anim_Value;
			
		
		float currentDist = Distance * currentPointPos * distorsshion;
		
		if(Distance_Animation)
			currentDist *= Distance_Anim_Value;
		
		
		// The angle grows by a fixed amount per call, independent of progress: with
		// NumberTurnsConstant 1 and 64 segments, that is 0.064π radians each call.
		f += 0.001f * (numberTurnsSumm * Mathf.PI);

        CurrentPosition.x = (curRadius * Mathf.Cos(f));
        CurrentPosition.y = curRadius * Mathf.Sin(f);
		CurrentPosition.z = currentDist;

        // This is checked before the increment, so with 64 segments Complete first turns true on
        // the 65th call, and later calls return at once without moving.
        if (CountSegments - CurrentSegment <= 0.0f) Complete = true;
		
		CurrentSegment++;
		
		
		return Complete;
    }
	
}


public class AnimationControllerSpiralUniform {
	
	public float Radius = 1;
	public float Distance = 1;
	public float Turns = 1;

 	public AnimationCurve CurveRadius;
	public AnimationCurve CurveDistance;
	public AnimationCurve CurveTurns;
	
	public Boolean Radius_Animation;
	public Boolean Distance_Animation;
	public Boolean Turns_Animation;
	
	public float Radius_Anim_Value;
	public float Distance_Anim_Value;
	public float Turns_Anim_Value;
	
    public Vector3 UpdateSpiral(float normalDist)
    {
		// Each curve is optional, and a null curve leaves its coefficient at 1.
		float radiusCoeff = 1.0f;
		if(CurveRadius != null)
		{
			radiusCoeff = CurveRadius.Evaluate(normalDist);
		}
		
		float curRadius = Radius * radiusCoeff;
		
		if (Radius_Animation)
			curRadius *= Radius_Anim_Value;
			
		
		
		float distCoeff = 1.0f;
		if(CurveDistance != null)
		{
			distCoeff = CurveDistance.Evaluate(normalDist);
		}
		
		float curDist = Distance * normalDist * distCoeff;
		
		if(Distance_Animation)
			curDist *= Distance_Anim_Value;
			
		
		float turnsCoeff = 1.0f;
		if(CurveTurns != null)
		{
			turnsCoeff = CurveTurns.Evaluate(normalDist);
		}
		
		float turns = Turns * turnsCoeff;
		
		if(Turns_Animation)
			turns *= Turns_Anim_Value;
		
		// Over normalDist 0 to 1 the point makes Turns revolutions: Turns 2 at normalDist 0.5
		// gives 2π, which puts the point at (curRadius, 0, curDist).
		float F = (turns) * normalDist * 2 * Mathf.PI;

		Vector3 curPos = new Vector3();
        curPos.x = (curRadius * Mathf.Cos(F));
        curPos.y = curRadius * Mathf.Sin(F);
		curPos.z = curDist;
				
		return curPos;
    }
	
}
