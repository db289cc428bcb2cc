/*
 * Sends a request over WWW after gzip compression and encryption, then reverses both on the reply.
 * sendRest waits for the protocol cipher, and makeRequest compresses without yielding when
 * syncWait is set and over several steps otherwise. encryptRequestSendItAndGetResponse then
 * encrypts, sends and sorts the result. Transport and decryption errors reach the callback as its
 * first argument with null data.
 */
using System;

using Pathfinding.Serialization.JsonFx;

// this transport is wrapper on top of www
public class ZSecureHttpTransport : BaseHttpTransport, IHttpTransport
{
    private void makeRequest(HttpRequest request, Action<string, string> cb)
    {
        if (request.options != null && request.options.syncWait)
        {
            makeSyncCompressionRequest(request, cb);
        }
        else
        {
            makeAsyncCompressionRequest(request, cb);
        }
    }

    private void makeSyncCompressionRequest(HttpRequest request, Action<string, string> cb)
    {
        // Passing true makes CompressData skip its per-chunk yields.
        MonoSingleton<GZipHelper>.get.Compress(request.post_data, (compressed) =>
        {
            encryptRequestSendItAndGetResponse(compressed, request, cb);
        }, true);
    }

    private void makeAsyncCompressionRequest(HttpRequest request, Action<string, string> cb)
    {
        MonoSingleton<GZipHelper>.get.Compress(request.post_data, (compressed) =>
        {
            encryptRequestSendItAndGetResponse(compressed, request, cb);
        }, false);
    }

    /// <summary>
    /// Checks in WWW response headers for error string. This is a fast fix, should be investigated.
    /// </summary>
    /// <returns><c>true</c>, if 503 error found in headers was ised, <c>false</c> otherwise.</returns>
    /// <param name="wrapper">Wrapper.</param>
    private bool Is503ErrorFoundInHeaders(WWWwrapper wrapper)
    {
        // Any header value containing the text 503 anywhere counts as a match. A response still in
        // progress returns false.
        UnityEngine.WWW response = wrapper.GetWaitObj();

        if (!response.isDone)
            return false;

        if (response == null || response.responseHeaders == null)
            return false;

        foreach (var item in response.responseHeaders)
        {
            if (!string.IsNullOrEmpty(item.Value) && item.Value.IndexOf("503") != -1)
                return true;
        }
        return false;
    }

    private void encryptRequestSendItAndGetResponse(byte[] compressed, HttpRequest request, Action<string, string> cb)
    {
        
        try
        {
            request.setContentType(HttpRequest.MIME_OCTET_STREAM);
            MonoSingleton<ProtocolCipher>.get.Encrypt(compressed, (cipherText) =>
            {
                // The ciphertext replaces the body, so send_request posts encrypted compressed
                // bytes with the octet-stream type set above.
                request.post_data = cipherText;

                Job process_work_job = new Job(send_request(request, (www) =>
                {
                    // manual error has priority over www pipeline error
                    if (!string.IsNullOrEmpty(www.manual_error))
                    {
                        zalleZo.Debug(this, String.Format("Manual error: {0}, Error: {1}", www.manual_error, www.error));
                        cb(www.manual_error, null);
                    }
                    else if (!string.IsNullOrEmpty(www.error))
                    {
                        // The WWW error is replaced by 503_error_from_www_headers when a header
                        // holds 503, and is otherwise passed on unchanged.
                        zalleZo.Debug(this, "Error: " + www.error);

                        // this is basic 503 detection mechanism
                        var error = Is503ErrorFoundInHeaders(www) ? "503_error_from_www_headers" : www.error;
                        cb(error, null);
                    }
                    else
                    {
                        MonoSingleton<ProtocolCipher>.get.Decrypt(www.bytes, (data) =>
                        {
                            if (data == null)
                            {
                                // When decryption returns null, the plain response text is sent as
                                // the error if it is non-empty; otherwise a fixed message is used.
                                cb(string.IsNullOrEmpty(www.text) ? "Response decription error!" : www.text, null);
                                return;
                            }

                            // Make decompression synchronous requests.
                            if (request.options != null && request.options.syncWait)
                            {
                                // This branch uses the single-argument overload, which drops the
                                // error, while the other branch hands cb DecompressData's pair
                                // directly. Either way, a failed decompression arrives as a null
                                // error and null text.
                                MonoSingleton<GZipHelper>.get.Decompress(data, (res) =>
                                {
                                    cb(null, res);
                                });
                            }
                            else
                                MonoSingleton<GZipHelper>.get.Decompress(data, cb);
                        });
                    }
                }), true);

            });
        }
        catch (Exception ex)
        {
            // Exceptions that escape the try block are only logged, and cb is not called from
            // here.
            zalleZo.Error(ex);
        }
    }
    
	public void sendRest(HttpRequest request, Action<string, string> cb)
	{
        MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(() =>
		{
		    makeRequest(request, cb);
		});
	}
}
