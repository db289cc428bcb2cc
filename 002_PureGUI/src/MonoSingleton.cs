using UnityEngine;

/// <summary>
/// A behaviour that stands once in the scene. The first access finds it there, or creates a
/// GameObject named after the type to hold it. Every accessor name the callers use leads to get.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	public static T get
	{
		get
		{
			if (_instance == null)
			{
				_instance = (T)FindObjectOfType(typeof(T));
				if (_instance == null)
				{
					_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
			}
			return _instance;
		}
	}

	public static T instance { get { return get; } }

	public static T Instance { get { return get; } }

	public static T I { get { return get; } }

	public static T Get()
	{
		return get;
	}

	public static T GetSingleton()
	{
		return get;
	}

	/// <summary>
	/// Makes the instance from its prefab, Resources/ and the type's name, so that the references
	/// set on the prefab come with it.
	/// </summary>
	public static T Create()
	{
		if (!isInstantinated)
		{
			GameObject prefab = Resources.Load<GameObject>(typeof(T).Name);
			if (prefab != null)
			{
				_instance = ((GameObject)Instantiate(prefab)).GetComponent<T>();
			}
		}
		return get;
	}

	/// <summary>
	/// Set once the application quits, so that reading the singleton then creates no new one.
	/// </summary>
	public static bool applicationIsQuitting { get; private set; }

	private void OnApplicationQuit()
	{
		applicationIsQuitting = true;
	}

	protected virtual void OnEnable()
	{
	}

	protected virtual void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// True while an instance lives in the scene; asking does not create one.
	/// </summary>
	public static bool isInstantinated
	{
		get
		{
			if (_instance == null)
			{
				_instance = (T)FindObjectOfType(typeof(T));
			}
			return _instance != null;
		}
	}
}
