// Stands in for Prime31's ActionExtensions: fires an event only when it has listeners.
using System;

namespace Prime31
{
    public static class ActionExtensions
    {
        public static void fire(this Action handler)
        {
            if (handler != null)
                handler();
        }

        public static void fire<T>(this Action<T> handler, T param)
        {
            if (handler != null)
                handler(param);
        }

        public static void fire<T, U, V>(this Action<T, U, V> handler, T param1, U param2, V param3)
        {
            if (handler != null)
                handler(param1, param2, param3);
        }
    }
}
