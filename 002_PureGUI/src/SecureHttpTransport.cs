/*
 * Sends a request as encrypted binary over WWW once the protocol cipher is ready. The body is
 * encrypted and replaces post_data, and the request goes out through send_request. Reply bytes are
 * decrypted before reaching the callback, while a WWW error is passed on with null data.
 */
using System;

using Pathfinding.Serialization.JsonFx;

// this transport is wrapper on top of www
public class SecureHttpTransport : BaseHttpTransport, IHttpTransport
{
    private void makeRequest(HttpRequest request, Action<string, string> cb)
    {
        request.setContentType(HttpRequest.MIME_OCTET_STREAM);
        MonoSingleton<ProtocolCipher>.get.Encrypt(request.post_data, (cipherText) =>
        {
            request.post_data = cipherText;
            Job process_work_job = new Job(send_request(request, (www) =>
            {

                if (!string.IsNullOrEmpty(www.error))
                {
                    zalleZo.Debug(this, "Error: " + www.error);
                    cb(www.error, null);
                }
                else
                {
                    MonoSingleton<ProtocolCipher>.get.Decrypt(www.bytes, (plaintext) =>
                    {
                        cb(null, plaintext);
                    });
                }
            }), true);
        });
    }

	public void sendRest(HttpRequest request, Action<string, string> cb)
	{
		// makeRequest runs only when ProtocolCipher invokes this delegate.
		MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(() =>
        {
		    makeRequest(request, cb);
        });
	}
}
