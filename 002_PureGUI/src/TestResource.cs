/*
 * Unity component whose on-screen buttons add and remove instances of a prefab loaded by name from
 * Resources and force asset unloading and garbage collection. On start it requests a download from
 * the app server URL and logs the handle's cache flag, state, asset and error.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestResource : MonoBehaviour 
{

	public string TestPrefabName;
	
	private List<Object> _objects = new List<Object>();
	
	void OnGUI()
	{
		int btn_dimension = 60;
		if (GUI.Button(new Rect(0, 0, btn_dimension, btn_dimension), "Add"))
		{
			// Random.Range with ints excludes the upper bound, so x and z land on whole numbers
			// from -10 to 9.
			_objects.Add(Object.Instantiate(Resources.Load(TestPrefabName), 
             	new Vector3(Random.Range(-10, 10), 0, Random.Range(-10, 10)),
             	Quaternion.identity));
		}
		// Removes the oldest instance first; with none left, the return also skips drawing the GC
		// button for that frame.
		if (GUI.Button(new Rect(0, btn_dimension, btn_dimension, btn_dimension), "Remove"))
		{
			if (_objects.Count == 0)
				return;
			Destroy(_objects[0]);
			_objects.RemoveAt(0);
		}
		if (GUI.Button(new Rect(0, btn_dimension * 2, btn_dimension, btn_dimension), "GC"))
		{
			Resources.UnloadUnusedAssets();
			System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);	
		}
	}
	
	void Start()
	{
        zalleZo.Debug(this, "Starting Download.");
        MonoSingleton<ResourcesManager>.get.Download(MonoSingleton<App>.get.serverUrl,
                                             ResourceLoadHanlder, 0);

	}
	
	void ResourceLoadHanlder(ResourceDownloadHandle handle)
	{
        zalleZo.Debug(this, "From Cache? " + handle.FromCache.ToString());
        zalleZo.Debug(this, handle.State.ToString());
        zalleZo.Debug(this, handle.Asset.ToString());
	    zalleZo.Debug(this, handle.Error.ToString());
	}

}
