/*
 * Supplies CustomRectRawImage with a single quad that covers the whole RectTransform and maps the
 * full texture, so the raw image is drawn as one plain rectangle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIRawImageWithoutRound : CustomRectRawImage
{
    protected override void SetupRects(List<Rect> inout_posRecArray, List<Rect> inout_uvRecArray)
    {
        Vector4 extVector4 = Vector4.zero;
        extVector4.x = 0;
        extVector4.y = 0;
        extVector4.z = 1;
        extVector4.w = 1;
        // The corners are shifted by the pivot and then scaled to the rect size. For example,
        // width 100, height 50 and pivot (0.5, 0.5) give min (-50, -25) and max (50, 25) in local
        // space.
        extVector4.x -= rectTransform.pivot.x;
        extVector4.y -= rectTransform.pivot.y;
        extVector4.z -= rectTransform.pivot.x;
        extVector4.w -= rectTransform.pivot.y;
        extVector4.x *= rectTransform.rect.width;
        extVector4.y *= rectTransform.rect.height;
        extVector4.z *= rectTransform.rect.width;
        extVector4.w *= rectTransform.rect.height;
        Rect posRect = Rect.MinMaxRect(extVector4.x, extVector4.y, extVector4.z, extVector4.w);
        // The UV rect always spans the whole texture from 0 to 1.
        Rect uvRect = Rect.MinMaxRect(0f, 0f, 1, 1);
        inout_posRecArray.Add(posRect);
        inout_uvRecArray.Add(uvRect);
    }
}
