// Stands in for the Facebook sign-in helper that asks for read (and publish) permissions (a sign-in service that can't be had here): signed out, it finishes at once with none granted.
using System;

public class FacebookAuthHelper
{
    private readonly Action onComplete;

    public FacebookAuthHelper(bool requestPublishPermissions, Action onComplete)
    {
        this.onComplete = onComplete;
    }

    public void start()
    {
        onComplete();
    }
}
