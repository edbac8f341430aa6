// Stand-in for the Amplitude analytics SDK: the key, the user and the events and revenue logged,
// recorded and logged.
using System.Collections.Generic;
using UnityEngine;

public class Amplitude
{
    static readonly PerRun<Amplitude> run = new PerRun<Amplitude>();
    public static Amplitude Instance { get { return run.Value; } }

    /// <summary>Every call that the SDK was given in this run.</summary>
    public static readonly Recorder record = new Recorder("Amplitude");

    public bool logging;

    public void init(string apiKey) { record.Add("init " + apiKey); }
    public void setUserId(string userId) { record.Add("user " + userId); }
    public void logEvent(string eventName) { record.Add("event " + eventName); }
    public void logEvent(string eventName, IDictionary<string, object> properties) { record.Add("event " + eventName, properties); }

    public void logRevenue(string productId, int quantity, double price, string receipt, string receiptSignature)
    {
        record.Add("revenue " + productId, new Dictionary<string, object> { ["quantity"] = quantity, ["price"] = price, ["receipt"] = receipt, ["signature"] = receiptSignature });
    }
}
