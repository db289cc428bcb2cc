// Stands in for Prime31's Facebook Graph client (a sign-in service that can't be had here): logged out, every request answers an error.
using System;
using System.Collections.Generic;

namespace Prime31
{
    public class Facebook
    {
        private const string NOT_LOGGED_IN = "not logged in";

        public static Facebook instance = new Facebook();

        public string accessToken;

        public void getMe(Action<string, FacebookMeResult> completionHandler)
        {
            completionHandler(NOT_LOGGED_IN, null);
        }

        public void graphRequest(string path, Action<string, object> completionHandler)
        {
            completionHandler(NOT_LOGGED_IN, null);
        }

        public void graphRequest(string path, HTTPVerb verb, Dictionary<string, object> parameters, Action<string, object> completionHandler)
        {
            completionHandler(NOT_LOGGED_IN, null);
        }

        public void graphRequestBatch(IEnumerable<FacebookBatchRequest> requests, Action<string, object> completionHandler)
        {
            completionHandler(NOT_LOGGED_IN, null);
        }
    }
}
