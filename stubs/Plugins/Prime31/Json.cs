// Stands in for Prime31's JSON helper; hands the work on to Newtonsoft.Json.
namespace Prime31
{
    public static class Json
    {
        public static string encode(object obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }
    }
}
