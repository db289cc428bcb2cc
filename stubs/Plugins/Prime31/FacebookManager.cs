// Stands in for Prime31's FacebookManager, the events of the Facebook plugin (a sign-in service that can't be had here): none fires.
using System;

namespace Prime31
{
    public static class FacebookManager
    {
        public static event Action<P31Error> loginFailedEvent;
        public static event Action<P31Error> graphRequestFailedEvent;
        public static event Action<P31Error> shareDialogFailedEvent;
        public static event Action<string> shareDialogSucceededEvent;
    }
}
