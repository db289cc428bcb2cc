/*
 * Shows only the icon matching the given resource type and hides the other three. The spice type
 * uses the redmin image, and any other type hides all four.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class ResourceCollection : MonoBehaviour
{
	// Fields
	public Image minerals;
	public Image uranium;
	public Image gold;
	public Image redmin;

	// Methods
	public void SetResource(ResourceType type)
	{
		this.minerals.gameObject.SetActive(type == ResourceType.minerals);
		this.uranium.gameObject.SetActive(type == ResourceType.uranium);
		this.gold.gameObject.SetActive(type == ResourceType.gold_ore);
		this.redmin.gameObject.SetActive(type == ResourceType.spice);
	}
}
