// Stands in for Prime31's JSON string helpers; hands the work on to Newtonsoft.Json.
namespace Prime31
{
    public static class JsonExtensions
    {
        public static string prettyPrint(this string json)
        {
            return Newtonsoft.Json.Linq.JToken.Parse(json).ToString(Newtonsoft.Json.Formatting.Indented);
        }
    }
}
