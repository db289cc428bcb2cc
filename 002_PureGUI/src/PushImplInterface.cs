using System.Collections.Generic;

/// <summary>
/// The platform's local and remote notifications, as Push uses them.
/// </summary>
public interface PushImplInterface
{
	void registerLocalPush(PushMessage push);

	void registerMultiplePushes(List<PushMessage> pushes);

	void removeAllLocalPushes();

	void checkForLocalNotifications();

	void checkForRemoteNotifications();

	void registerForRemotePushes(CallbackS cb);
}
