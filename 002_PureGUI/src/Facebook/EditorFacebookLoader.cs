/*
 * Supplies the editor Facebook implementation by fetching the EditorFacebook component, adding one
 * if none exists.
 */
using Facebook;
using UnityEngine;

namespace Facebook
{
	public class EditorFacebookLoader : FB.CompiledFacebookLoader
	{
		protected override IFacebook fb {
			get {
				return FBComponentFactory.GetComponent<EditorFacebook>(IfNotExist.AddNew);
			}
		}
	}
}
