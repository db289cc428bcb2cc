// Stands in for Prime31's Utils: logs an object as JSON.
namespace Prime31
{
    public static class Utils
    {
        public static void logObject(object obj)
        {
            UnityEngine.Debug.Log(Json.encode(obj));
        }
    }
}
