/*
 * Runs the research building: it supplies a bubble offset read from a config string and a rally
 * point below and to the right of its cell.
 */
using UnityEngine;

/// <summary>
/// Лаборатория
/// </summary>
public class FactoryResearchCenter : BuilderMapObject
{
    private Vector3 _bblOffset = Vector3.zero;
    private string _lastResearchCenterBubbleOffset = string.Empty;
    /// <summary>
    /// Stays zero until the config string is non-empty; after that it is parsed into a vector.
    /// </summary>
    public override Vector3 BubbleOffset
    {
        get
        {
            if (!string.IsNullOrEmpty(ConfigConstants.research_center_bbl_offset) &&
                ConfigConstants.research_center_bbl_offset != _lastResearchCenterBubbleOffset)
            {
                _bblOffset = ConfigConstants.ConvertStringToVector(ConfigConstants.research_center_bbl_offset);
            }
            return _bblOffset;
        }
    }
    public override MapObjectType GetObjectType()
    {
        return MapObjectType.FactoryResearch;
    }


    public override Int2 UpdateRallyPosition(Int2 rallyPosition, bool setWithinWalkableBorders)
    {
        // Example: Width 3 and Height 5 move the point 6 cells down in y (2 + 1 + 3) and 2 cells
        // right in x (1 + 1).
        rallyPosition.y -= Height / 2 + Height % 2 + 3;
        rallyPosition.x += Width / 2 + Width % 2;
        
        if (setWithinWalkableBorders)
        {
            MapView.SetPositionWithinWalkableBorders(ref rallyPosition);
        }

        return rallyPosition;
    }
}
