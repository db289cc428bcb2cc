/*
 * Asset holding the materials and tuning values that the lurker view reads for its hidden-state
 * transition.
 */
using UnityEngine; 

public class LurkerViewControllerPropHolder : ScriptableObject {
	public Material HidenStyleMaterial;
	public Material AshTransitionMaterial;
	public Material StandartMaterial;
	
	public float TransitionTime;
	public Color HidenColor;
	public float MaxOutlineWide;
	public float WireScale;
}
