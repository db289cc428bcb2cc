// Stands in for Prime31's TwitterManager, the events of the Twitter plugin (a sign-in service that can't be had here): only failures fire.
using System;

namespace Prime31
{
    public static class TwitterManager
    {
        public static event Action<string> loginSucceededEvent;
        public static event Action<string> loginFailedEvent;
        public static event Action<object> requestDidFinishEvent;
        public static event Action<string> requestDidFailEvent;

        internal static void loginFailed(string error)
        {
            loginFailedEvent.fire(error);
        }

        internal static void requestFailed(string error)
        {
            requestDidFailEvent.fire(error);
        }
    }
}
