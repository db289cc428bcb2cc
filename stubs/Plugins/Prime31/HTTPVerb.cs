// Stands in for Prime31's HTTPVerb (the verbs of a Graph request).
namespace Prime31
{
    public enum HTTPVerb
    {
        GET,
        POST
    }
}
