/*
 * Holds the FX_Btn reference of a menu entry.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIMenuButton : UIBehaviour
{	
	public FX_Btn Button;
}
