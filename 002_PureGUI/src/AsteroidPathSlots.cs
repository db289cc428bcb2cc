/*
 * Divides the rim of a circular asteroid into evenly spaced slots and tracks which ones a path
 * holds. The constructor fits as many slot diameters as the circumference allows and places each
 * slot on the XZ plane at its angle. A caller turns a direction into a free slot index with
 * GetAvalibleSlotIndexForDirection and reads that slot's position with GetLocalSlotPosByIndex.
 * HoldSlotByIndex marks the slot and ReleaseSlotByIndex frees it. The index passed to these last
 * three must be valid, not -1.
 */
using UnityEngine;
using System.Collections.Generic;
////////////////////////////////////////////////////////////////////////////////////

public class AsteroidPathSlots
{
    /// <summary>
    /// One rim slot: its angle in degrees from +X, its local position at that angle, and whether a
    /// path holds it.
    /// </summary>
    private struct PathSlotStruct
    {
        public bool isHoldByPath;
        public Vector3 slotLocalPos;
        public float localAngle;
    }
    
    //----------------------------------------------------------------------------------------------------------
    private List<PathSlotStruct> m_avalibleSlots;
    //----------------------------------------------------------------------------------------------------------
    public AsteroidPathSlots(float in_asteroidRadius, float in_pathSlotRadius)
    {
        // On bad input the list stays null, and GetAvalibleSlotIndexForDirection then logs and
        // returns -1.
        if(in_asteroidRadius <= 0 || in_pathSlotRadius <= 0)
        {
            zalleZo.Error(this, "BUG: asteroid slots arguments is wrong !!!");
            return;
        }
        float astroidLength = 2.0f * Mathf.PI * in_asteroidRadius;
        // Radius 10 with slot radius 2 gives 62.83 / 4 = 15.7, floored to 15 slots 24 degrees
        // apart; a slot wider than the whole rim gives 0 and aborts.
        int approxAverageSlotCountOnXAxle = Mathf.FloorToInt(astroidLength / (in_pathSlotRadius * 2.0f));
        if(approxAverageSlotCountOnXAxle == 0)
        {
            zalleZo.Error(this, "BUG: asteroid slots count is 0 !!!");
            return;
        }
        
        m_avalibleSlots = new List<PathSlotStruct>(approxAverageSlotCountOnXAxle);
        
        // The struct is a value type, so each Add stores its own copy of the current fields.
        PathSlotStruct slotStruct = new PathSlotStruct();
        slotStruct.isHoldByPath = false;
        
        for(int slotIndex = 0; slotIndex < approxAverageSlotCountOnXAxle; ++slotIndex)
        {
            float curAngle = slotIndex * 360.0f / approxAverageSlotCountOnXAxle;
            
            slotStruct.localAngle   = curAngle;
            // Angle 0 lies on +X and 90 degrees on +Z, which matches the angle measured for
            // directions in the lookup.
            slotStruct.slotLocalPos = new Vector3(in_asteroidRadius * Mathf.Cos(curAngle * Mathf.Deg2Rad), 0, in_asteroidRadius * Mathf.Sin(curAngle * Mathf.Deg2Rad));
            
            m_avalibleSlots.Add(slotStruct);
        }
    }
    //----------------------------------------------------------------------------------------------------------
    // return -1 is not found !
    public int GetAvalibleSlotIndexForDirection(Vector3 in_direction, bool in_searchOnDirection, bool in_CCW)
    {
        if(m_avalibleSlots == null)
        {
            zalleZo.Error(this, "BUG: asteroid slots list m_avalibleSlots is Null !!!");
            return -1;
        }
        
        if(m_avalibleSlots.Count == 0)
        {
            zalleZo.Error(this, "BUG: asteroid slots count is 0 !!!");
            return -1;
        }
        
        int avalibleSlotIndex = -1;
        
        // Vector3.Angle only returns 0..180, so directions with negative z are mirrored to
        // 180..360 to match the slot angles.
        float angleAxleX = Vector3.Angle(Vector3.right, in_direction);
        if(in_direction.z < 0.0f)
            angleAxleX = 360.0f - angleAxleX;
        
        float slotAngleStep = (360.0f / (float)(m_avalibleSlots.Count));
        
        float sourceIndexAsFloat = angleAxleX / slotAngleStep;
        
        // With 15 slots, a direction at 100 degrees gives 4.17 and slot 4; one at 350 degrees
        // gives 14.58, which rounds to 15 and wraps to slot 0.
        int sourceSlotIndex = Mathf.RoundToInt(sourceIndexAsFloat);
        if(sourceSlotIndex >= m_avalibleSlots.Count)
            sourceSlotIndex = 0;
        
        
        PathSlotStruct sourceSlotStruct = m_avalibleSlots[sourceSlotIndex];
        if(sourceSlotStruct.isHoldByPath == true)
        {
            // Count - 1 steps reach every other slot exactly once, both in one-direction mode and
            // when alternating, since the two cursors then split the steps between them. If all
            // slots are held the result stays -1.
            int maxSlotSearchCount = m_avalibleSlots.Count - 1;
            int currentSearchLeftSlotIndex  = sourceSlotIndex;
            int currentSearchRightSlotIndex = sourceSlotIndex;
            
            // When forced to one direction, the search follows in_CCW. Otherwise the starting search
            // direction depends on whether the direction's slot position (as a
            // float) is above half a step. This is measured from slot 0, not from the nearest
            // slot, so any slot past the first starts the search upward.
            bool searchCCW = in_searchOnDirection ? in_CCW : sourceIndexAsFloat > 0.5f;
            
            for(int realSearchIndex = 0; realSearchIndex < maxSlotSearchCount; ++realSearchIndex)
            {            
                if(searchCCW == true)
                {
                    // Searching upward increments the index and wraps past the last slot to 0; the
                    // other branch decrements and wraps to the last slot.
                    currentSearchLeftSlotIndex++;
                    if(currentSearchLeftSlotIndex >= m_avalibleSlots.Count)
                        currentSearchLeftSlotIndex = 0;
                    
                    PathSlotStruct slotStructLeft = m_avalibleSlots[currentSearchLeftSlotIndex];
                    if(slotStructLeft.isHoldByPath == false)
                    {
                        avalibleSlotIndex = currentSearchLeftSlotIndex;
                        break;
                    }
                }
                else
                {
                    currentSearchRightSlotIndex--;
                    if(currentSearchRightSlotIndex < 0)
                        currentSearchRightSlotIndex = (m_avalibleSlots.Count - 1);
                    
                    PathSlotStruct slotStructRight = m_avalibleSlots[currentSearchRightSlotIndex];
                    if(slotStructRight.isHoldByPath == false)
                    {
                        avalibleSlotIndex = currentSearchRightSlotIndex;
                        break;
                    }
                }
                
                // Alternating makes the search spread outward: from slot 4, starting upward, it
                // tries 5, 3, 6, 2 and so on.
                if(in_searchOnDirection == false)
                    searchCCW = !searchCCW;
            }
        }
        else
        {
            avalibleSlotIndex = sourceSlotIndex;
        }
        
        return avalibleSlotIndex;
    }
    //----------------------------------------------------------------------------------------------------------
    public Vector3 GetLocalSlotPosByIndex(int in_index)
    {
        return m_avalibleSlots[in_index].slotLocalPos;
    }
    //----------------------------------------------------------------------------------------------------------
    public void HoldSlotByIndex(int in_index)
    {
        // The list returns a copy of the struct, so the change only takes effect once it is
        // written back by index.
        PathSlotStruct slotStruct = m_avalibleSlots[in_index];
        if(slotStruct.isHoldByPath == true)
        {
            // Holding an already held slot only logs; the flag is left unchanged.
            zalleZo.Error(this, "Asteroid slot is already hold");            
            return;
        }
        
        slotStruct.isHoldByPath = true;
        m_avalibleSlots[in_index] = slotStruct;
    }
    //----------------------------------------------------------------------------------------------------------
    public void ReleaseSlotByIndex(int in_index)
    {
        PathSlotStruct slotStruct = m_avalibleSlots[in_index];
        if(slotStruct.isHoldByPath == false)
        {
            // Releasing a free slot only logs; the state is left as it is.
            zalleZo.Error(this, "Asteroid slot is already free");            
            return;
        }
        
        slotStruct.isHoldByPath = false;
        m_avalibleSlots[in_index] = slotStruct;
    }
    //----------------------------------------------------------------------------------------------------------
}
