// Stands in for GameAnalytics' event queue (an analytics service that can't be had here): holds nothing, sends nothing.
public static class GA_Queue
{
    public static void ForceSubmit()
    {
    }
}
