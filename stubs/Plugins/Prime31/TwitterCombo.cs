// Stands in for Prime31's TwitterCombo (a sign-in service that can't be had here): signed out, login and posts fail.
namespace Prime31
{
    public static class TwitterCombo
    {
        private const string NOT_LOGGED_IN = "not logged in";

        public static void init(string consumerKey, string consumerSecret)
        {
        }

        public static bool isLoggedIn()
        {
            return false;
        }

        public static void showLoginDialog()
        {
            TwitterManager.loginFailed(NOT_LOGGED_IN);
        }

        public static void postStatusUpdate(string status)
        {
            TwitterManager.requestFailed(NOT_LOGGED_IN);
        }
    }
}
