// Stands in for the device's support plug-in (the Java class gl.fx.unity_android_library.fxSupport, reached through the
// Java bridge): its mail composer logs what it is handed and keeps the mails composed, as the player would see them in
// the mail app; sendToBackground puts the app in the background, which the game hears as OnApplicationPause(true).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class DeviceSupport
    {
        public const string JavaClass = "gl.fx.unity_android_library.fxSupport";

        public class Mail
        {
            public string Title, To, Subject, Body, Attachment;
        }

        public static readonly List<Mail> Composed = new List<Mail>();

        internal static void Call(string method, object[] args)
        {
            if (method == "composeEmail")
            {
                // composeEmail(title, to, subject, body, attachment), as fxSupport takes it.
                var mail = new Mail { Title = (string)args[0], To = (string)args[1], Subject = (string)args[2], Body = (string)args[3], Attachment = (string)args[4] };
                lock (Composed) Composed.Add(mail);
                Debug.Log(string.Format("[Mail composer] to: {0}, subject: {1}, body: {2}, attachment: {3} characters", mail.To, mail.Subject, mail.Body, mail.Attachment.Length));
            }
            else if (method == "sendToBackground")
            {
                Debug.Log("[Device] the app goes to the background");
                EngineHost.Pause(true);
            }
        }
    }
}
