// Stands in for Prime31's Etcetera plugin for Android (a device web view that can't be had here): shows nothing.
public static class EtceteraAndroid
{
    public static void showWebView(string url)
    {
    }

    public static void inlineWebViewShow(string url, int x, int y, int width, int height)
    {
    }
}
