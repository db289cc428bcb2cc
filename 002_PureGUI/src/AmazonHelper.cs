/*
 * Exposes two static ADM events that are backed by private static delegates, so subscriptions
 * outlast any single instance until they are removed. InitializeADM only logs a debug line and a
 * warning. Each of the two private callbacks logs the value it receives and then fires the
 * matching event with that value.
 */
using System;
using Prime31;

public class AmazonHelper : MonoSingleton<AmazonHelper>
{
	private static Action<string> _admRegisteredEvent;

	private static Action<string> _admRegistrationErrorEvent;

	public static event Action<string> ADMRegistered
	{
		add
		{
			_admRegisteredEvent += value;
		}
		remove
		{
			_admRegisteredEvent -= value;
		}
	}

	public static event Action<string> ADMRegistrationError
	{
		add
		{
			_admRegistrationErrorEvent += value;
		}
		remove
		{
			_admRegistrationErrorEvent -= value;
		}
	}

	public void InitializeADM()
	{
		zalleZo.Debug(this, "InitializeADM");
		zalleZo.Warn(this, "Adm available only on amazon");
	}

	private void __java_onAdmIDReceived(string id)
	{
		zalleZo.Debug(this, "Received ID: " + id);
		ActionExtensions.fire<string>(_admRegisteredEvent, id);
	}

	private void __java_onADMRegistrationError(string errorId)
	{
		zalleZo.Debug(this, "Received Error: " + errorId);
		ActionExtensions.fire<string>(_admRegistrationErrorEvent, errorId);
	}
}
