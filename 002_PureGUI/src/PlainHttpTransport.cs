using System;

using Pathfinding.Serialization.JsonFx;

// this transport is wrapper on top of www
public class PlainHttpTransport : BaseHttpTransport, IHttpTransport
{
    /// <summary>
    /// The request is passed through unchanged; the caller gets the raw WWW error and text.
    /// </summary>
    public void sendRest(HttpRequest request, Action<string, string> cb)
    {
        Job process_work_job = new Job(send_request(request, (www) =>
        {
            cb(www.error, www.text);
        }), true);
    }

}
