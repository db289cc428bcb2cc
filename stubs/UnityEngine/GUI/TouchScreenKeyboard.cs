// Stands in for the Unity engine: the device's on-screen keyboard; the host may set its text and close it.
namespace UnityEngine
{
    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7 }

    public class TouchScreenKeyboard
    {
        internal static TouchScreenKeyboard s_Open;

        public static bool hideInput { get; set; }

        public static bool visible { get { return s_Open != null && s_Open.active; } }

        public static TouchScreenKeyboard Open(string text) { return Open(text, TouchScreenKeyboardType.Default, true, false, false); }

        /// <summary>
        /// This stub ignores keyboardType, autocorrection, multiline and secure, which Unity passes
        /// to the device keyboard.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure)
        {
            if (s_Open != null) s_Open.active = false;
            return s_Open = new TouchScreenKeyboard { text = text ?? "", active = true };
        }

        public string text { get; set; }
        public bool active { get; set; }
        public bool done { get; set; }
        public bool wasCanceled { get; set; }
    }
}
