/// <summary>
/// A plain class that stands once; the first access creates it. Every accessor name the callers
/// use leads to get.
/// </summary>
public class ClassSingleton<T> where T : class, new()
{
	private static T _instance;

	public static T get
	{
		get
		{
			if (_instance == null)
				_instance = new T();
			return _instance;
		}
	}

	public static T instance { get { return get; } }

	public static T Instance { get { return get; } }

	public static T I { get { return get; } }

	public static T shared { get { return get; } }

	public static T Get()
	{
		return get;
	}

	public static T GetSingleton()
	{
		return get;
	}

	/// <summary>
	/// True once the instance was made; asking does not make one.
	/// </summary>
	public static bool isInstantinated
	{
		get { return _instance != null; }
	}
}
