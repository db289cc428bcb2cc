/*
 * Lazily attaches an InputImpl_Mobile component to this GameObject the first time manager is read,
 * then keeps returning it.
 */
using UnityEngine;

public class FxInputManager : MonoBehaviour
{
	private InputInterface _manager;

	public InputInterface manager
	{
		get
		{
			// A null check creates the component on first access, so callers never get null and
			// repeated reads share one instance.
			if (this._manager == null)
			{
				this.CreateManager();
			}
			return this._manager;
		}
	}

	private void CreateManager()
	{
		this._manager = FormUtility.AddComponent<InputImpl_Mobile>(base.gameObject);
	}
}
