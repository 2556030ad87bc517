// Replaces the Adjust SDK: analytics, so calls are recorded and nothing is sent.
using System.Collections.Generic;
using System.Linq;

/// <summary>Records each tracking call as a line in Calls; nothing is sent.</summary>
public static class Adjust
{
    public static readonly List<string> Calls = new List<string>();

    public static void trackEvent(string eventToken, Dictionary<string, string> parameters = null)
    {
        Calls.Add("trackEvent " + eventToken + Format(parameters));
    }

    public static void trackRevenue(double cents, string eventToken = null, Dictionary<string, string> parameters = null)
    {
        Calls.Add("trackRevenue " + cents + " " + eventToken + Format(parameters));
    }

    static string Format(Dictionary<string, string> parameters)
    {
        return parameters == null ? string.Empty : " " + string.Join(",", parameters.Select(p => p.Key + "=" + p.Value));
    }
}
