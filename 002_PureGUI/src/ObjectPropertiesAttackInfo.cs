using System;
using UnityEngine;
using Object = UnityEngine.Object;

[ExecuteInEditMode] //attention! crutch for serialization of monobehaviour in editor.

// script for unit prefab, it contains info about target
public class ObjectPropertiesAttackInfo : MonoBehaviour
{
    [SerializeField] 
    public AttackInfoPropContainer GroundInfo;
    [SerializeField] 
    public AttackInfoPropContainer AirInfo;
}
