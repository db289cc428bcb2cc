/*
 * Describes an outgoing request: its type, URI, headers, optional body, and the RequestOptions
 * that BaseHttpTransport reads to choose how to wait. make_www hands the request to
 * NetworkManager, sending only the URI for GET and the body with headers for every other type.
 */
using System.Collections;



public class RequestOptions
{
    public bool syncWait = false; // should wait until response arrives
    public bool skipWait = false; // should NOT wait until response arrives. Take nothing from httpRequest
    public bool wrapped_downloader = false; // uses wrapped_downloader
	public bool doResponseCallback = true; // call response callback
	public float wrapped_downloader_wait_time = 10f; // max time for will wait in seconds.
	
	public override string ToString ()
	{
		return string.Format ("[RequestOptions: doResponseCallback={0}, syncWait={1}, skipWait={2}]", doResponseCallback, syncWait, skipWait);
	}
    
	    
}

public class HttpRequest
{
    public static string MIME_JSON = "application/json";
	public static string MIME_OCTET_STREAM = "application/octet-stream";

    private Hashtable _headers = new Hashtable();


    /// <summary>
    /// A null options argument is replaced by a fresh RequestOptions, so options is never null
    /// after construction.
    /// </summary>
    public HttpRequest(RequestType type, System.Uri uri, RequestOptions options = null)
    {
        this.type = type;
        this.uri = uri;
        this.options = options;

        if (this.options == null)
        {
            this.options = new RequestOptions();
        }
    }

    public Hashtable headers
    {
        get
        {
            return _headers;
        }
    }

    public byte[] post_data { get; set; }
	public RequestType type { get; private set; }
    public System.Uri uri { get; private set; }
    public RequestOptions options { get; private set; }

    /// <summary>
    /// Sets Content-Length to the body length, overwriting any existing value with a warning. With
    /// no body, the headers are left unchanged.
    /// </summary>
    private void build()
    {
        if (post_data != null)
        {
            if (_headers.ContainsKey("Content-Length"))
            {
                zalleZo.Warn(this, "Request already contains Content-Length header. Updating. This is probably not what you intended!");
                _headers["Content-Length"] = post_data.Length;
            }
            else
            {
                _headers.Add("Content-Length", post_data.Length);                
            }
        }
    }

    public WWWwrapper make_www()
    {
        WWWwrapper www = null;

        // Only GET omits the body. Any other RequestType goes through the overload that also takes
        // post_data and the header table.
        if (type == RequestType.GET)
        {
            www = NetworkManager.Instance().Send(uri.ToString());
        }
        else
        {
            www = NetworkManager.Instance().Send(uri.ToString(), post_data, _headers);
        }

        return www;
    }

    /// <summary>
    /// post_data is reported as a length of 0 when null, so the string can be built before a body
    /// is set.
    /// </summary>
    public override string ToString()
    {
        return string.Format("[HttpRequest: type={0}, uri={1}, headers={2}, post_data length={3}, options={4}",
                             System.Enum.GetName(typeof(RequestType), type),
                             uri.ToString(),
                             LogUtils.ToPrettyString(_headers),
                             post_data == null ? 0 : post_data.Length,
                             options);
    }
    
    /// <summary>
    /// Replaces an existing Content-Type or adds one, so repeated calls leave a single header
    /// holding the last value.
    /// </summary>
    public void setContentType(string mime_type)
    {
        if (_headers.ContainsKey("Content-Type"))
        {
            _headers["Content-Type"] = mime_type;
        }
        else
        {
            _headers.Add("Content-Type", mime_type);
        }
    }

}
