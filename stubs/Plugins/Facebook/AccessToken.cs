// Stands in for Facebook's Unity SDK AccessToken (a sign-in service that can't be had here): logged out, there is no current token.
using System;

namespace Facebook.Unity
{
    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; private set; }

        public DateTime ExpirationTime { get; private set; }

        public string UserId { get; private set; }
    }
}
