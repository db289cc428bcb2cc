/*
 * Holds the data for one statue entry in a scroll list: lock state and lock texts, cost and
 * reclaim amounts, build time, buff values and the loaded 3D object.
 */
using System;
using UnityEngine;

public class StatueItemData : IScrollItemData
{
    public bool Locked;
    public int ItemCode;
    public int ClassId;
    public string ItemName;
    public int BuildTime;
    public GameObject ItemObject;
    public CrystalCost Cost;
    public CrystalCost ReclaimCrystal;
    public StatueType Type;
    public string LockedTextBlue;
    public string LockedTextWhite;
    public string BuffText;
    public string ShortBuffText;
    public int BuffCode;
    public int BuffValue;

    public string Name
    {
        get
        {
            // The scroll-item name is null for every statue.
            return null;
        }
    }
}
