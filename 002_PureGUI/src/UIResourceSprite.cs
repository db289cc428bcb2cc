/*
 * Loads a Sprite from Resources each time Uri is set and puts it on the Image found in Awake; a
 * failed load keeps the current sprite.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UIResourceSprite : MonoBehaviour
{
	public Image image;
	private string resourceUri;

	public void LoadResource()
	{
		if(image!=null)
		{
			var resource = Resources.Load<Sprite>(resourceUri);
			if(resource!=null)
			{
				image.sprite = resource;
			}
		}
	}

	public string Uri
	{
		get
		{
			return resourceUri;
		}

		set
		{
			resourceUri = value;
			LoadResource();
		}
	}

	void Awake()
	{
		image = this.gameObject.GetComponent<Image>();
	}
}
