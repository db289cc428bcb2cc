using UnityEngine;

[ExecuteInEditMode]//attention! crutch for serialization of monobehaviour in editor.
//monobehaviour properties of game object
public class ObjectPropertiesAttackTransform : MonoBehaviour 
{
    //array of transforms of attack points
    [SerializeField] public Transform[]         GroundShotPoints;
    [SerializeField] public Transform[]         AirShotPoints;

    [SerializeField] public Transform[]         GroundAttackTransformsEveryAttack;
    [SerializeField] public Transform[]         AirAttackTransformsEveryAttack;

    [SerializeField] public Transform[]         GroundAttackTransformsContinuous;
    [SerializeField] public Transform[]         AirAttackTransformsContinuous;
    
    /// <summary>
    /// Prefab whose component carries the shared attack settings.
    /// </summary>
    [SerializeField] public GameObject          PrefubWithCommonAttackInfo;
}
