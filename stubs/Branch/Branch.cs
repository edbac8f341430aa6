// Stand-in for the Branch.io attribution SDK: a session opened without a link, the identity, and the
// events sent, recorded and logged.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum BranchEventType { ACHIEVE_LEVEL, PURCHASE }

/// <summary>The currencies that the store stand-in reports.</summary>
public enum BranchCurrencyType { KRW }

/// <summary>What a link that opened the app carried; the app is never opened from a link here.</summary>
public class BranchUniversalObject
{
    public string ToJsonString() { return "{}"; }
}

public class BranchLinkProperties
{
    public string ToJsonString() { return "{}"; }
}

public class BranchEvent
{
    readonly Dictionary<string, object> data = new Dictionary<string, object>();
    readonly string name;

    public BranchEvent(string name) { this.name = name; }
    public BranchEvent(BranchEventType type) { name = type.ToString(); }

    public void SetAffiliation(string affiliation) { data["affiliation"] = affiliation; }
    public void SetCurrency(BranchCurrencyType currency) { data["currency"] = currency; }
    public void SetRevenue(float revenue) { data["revenue"] = revenue; }
    public void SetTransactionID(string id) { data["transaction_id"] = id; }
    public void AddCustomData(string key, string value) { data[key] = value; }

    internal void RecordTo(Recorder recorder) { recorder.Add("event " + name, data); }
}

public class Branch
{
    /// <summary>Every call that the SDK was given in this run.</summary>
    public static readonly Recorder record = new Recorder("Branch");

    public static void initSession(Action<BranchUniversalObject, BranchLinkProperties, string> callback)
    {
        record.Add("init session");
        Engine.Post(() => callback(new BranchUniversalObject(), new BranchLinkProperties(), null));
    }

    public static void setIdentity(string userId) { record.Add("identity " + userId); }

    public static void sendEvent(BranchEvent branchEvent) { branchEvent.RecordTo(record); }
}
