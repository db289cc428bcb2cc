using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// A sprite whose picture is the texture at ResourceUri, loaded through Resources.
	/// </summary>
	public class PureResourceSprite : PureSprite
	{
		private string resourceUri;

		public string ResourceUri
		{
			get { return resourceUri; }
			set
			{
				if (resourceUri == value)
				{
					return;
				}
				resourceUri = value;
				Texture2D texture = Resources.Load(value, typeof(Texture2D)) as Texture2D;
				Renderer spriteRenderer = GetComponent<Renderer>();
				if (texture != null && spriteRenderer != null)
				{
					spriteRenderer.material.mainTexture = texture;
				}
			}
		}
	}
}
