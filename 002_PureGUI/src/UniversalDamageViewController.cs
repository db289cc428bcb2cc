/*
 * MonoBehaviour with a MaximumDamage limit of 5000 and a SetDamage(direction, power) entry point.
 */
using UnityEngine;

public class UniversalDamageViewController : MonoBehaviour
{
	public float MaximumDamage = 5000;
	
	public void SetDamage(Vector3 in_damageVector, float in_damagePower)
	{
	}
}
