// Stand-in for the Google Universal Analytics client (Analytics.gua): a plain stand-in for an online
// service; event hits are dropped.
public static class Analytics
{
    public static readonly GoogleUniversalAnalytics gua = new GoogleUniversalAnalytics();
}

public class GoogleUniversalAnalytics
{
    public void sendEventHit(string eventCategory, string eventAction, string eventLabel = null, int eventValue = -1) { }
}
