/*
 * Sends one request at a time over the shared TCP connection and treats the next incoming message
 * as its response. The body is compressed, encrypted and sent, and the reply is decrypted and
 * decompressed before the stored callback receives it. Events are subscribed per request and
 * removed on the first message or on a disconnect.
 */
using System;
using UnityEngine;

public class HttpViaTcpTransport : IHttpTransport
{
	private Job SendRequestJob;	
	/// <summary>
	/// Only one callback is held, so a second sendRest before the reply is refused.
	/// </summary>
	private Action<string, string> cb;
	
	/// <summary>
	/// Clears the slot before the callback runs. A new sendRest is therefore accepted as soon as a
	/// result is taken, even while decryption of the reply is still pending.
	/// </summary>
	private Action<string, string> TakeCallback()
	{
		Action<string, string> taken = cb;
		cb = null;
		return taken;
	}
	
	private string decodedMessage;
	
	public void sendRest(HttpRequest request, Action<string, string> _cb)
	{
		if(cb != null)
		{
			// A second request while one is pending gets request_in_progress at once and does not
			// replace the pending callback.
			_cb("request_in_progress", null);
			return;
		}
		
		cb = _cb;
		
		if(MonoSingleton<TcpTransport>.get.is_connected)
		{
			SubscribeToEvents();
			SendRequest(request);
		}
		else
		{
			TakeCallback()("tcp_is_not_connected", null);
		}
	}
	
	private void SubscribeToEvents()
	{
		zalleZo.Info(this, "Subscibed to events");
			
		TcpTransport.onDisconected += onDisconectedHandler;		
		TcpTransport.onMessage += onMessageHandler;
	}
	
	private void UnsubscribeFromEvents()
	{
		zalleZo.Info(this, "Unsubscibed to events");
				
		TcpTransport.onDisconected -= onDisconectedHandler;		
		TcpTransport.onMessage -= onMessageHandler;
	}
	
	private void onDisconectedHandler()
	{
		zalleZo.Error(this, "TcpTransport has disconnected in request send");
			
		UnsubscribeFromEvents();
		TakeCallback()("tcp_disconnected", null);
	}
	
	private void onMessageHandler(byte[] message)
	{
		zalleZo.Info(this, "Received message of size: " + (message == null ? 0 : message.Length));

		UnsubscribeFromEvents();
		Action<string, string> callback = TakeCallback();
		
		if(message == null)
		{
			zalleZo.Error(this, "Message is null");
			callback("message_is_null", null);
			return;
		}
		
		MonoSingleton<ProtocolCipher>.get.Decrypt(message, (data) =>
		{
			if(data == null)
			{
				callback("decrypt_failed", null);
				return;
			}
			
			MonoSingleton<GZipHelper>.get.Decompress(data, (res) =>
			{
				callback(null, res);	
			});

		});
	}
	
	private void SendRequest(HttpRequest request)
	{
		MonoSingleton<GZipHelper>.get.Compress(request.post_data, (compressed) =>
		{
			MonoSingleton<ProtocolCipher>.get.Encrypt(compressed, (cipherText) =>
			{
				MonoSingleton<TcpTransport>.get.sendMessage(cipherText);
			});
			
		});
	}
}
