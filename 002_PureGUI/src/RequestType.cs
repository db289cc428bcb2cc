/// <summary>
/// The HTTP method of a request.
/// </summary>
public enum RequestType
{
	GET,
	POST
}
