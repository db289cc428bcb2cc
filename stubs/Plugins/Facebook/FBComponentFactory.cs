// Stands in for Facebook's Unity SDK FBComponentFactory: finds (or adds) a component on the SDK's own game object.
using UnityEngine;

namespace Facebook
{
    public static class FBComponentFactory
    {
        private static GameObject facebookGameObject;

        public static T GetComponent<T>(IfNotExist ifNotExist = IfNotExist.AddNew) where T : MonoBehaviour
        {
            if (facebookGameObject == null)
            {
                facebookGameObject = new GameObject("UnityFacebookSDKPlugin");
                Object.DontDestroyOnLoad(facebookGameObject);
            }
            T component = facebookGameObject.GetComponent<T>();
            if (component == null && ifNotExist == IfNotExist.AddNew)
                component = facebookGameObject.AddComponent<T>();
            return component;
        }
    }
}
