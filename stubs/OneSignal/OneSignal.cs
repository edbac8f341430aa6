// Stand-in for the OneSignal push SDK: keeps the subscription and the tags of this run, tells the
// observers of a subscription change on the frame loop, and records and logs every call.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum OSNotificationPermission { NotDetermined, Authorized, Denied }

public class OSNotificationOpenedResult { }

public class OSPermissionState
{
    public OSNotificationPermission status;
}

public class OSSubscriptionState
{
    public string userId, pushToken;
    public bool subscribed;
    public override string ToString() { return "userId " + userId + ", subscribed " + subscribed; }
}

public class OSPermissionStateChanges
{
    public OSPermissionState from, to;
}

public class OSSubscriptionStateChanges
{
    public OSSubscriptionState from, to;
    public override string ToString() { return "from (" + from + ") to (" + to + ")"; }
}

public class OSPermissionSubscriptionState
{
    public OSPermissionState permissionStatus;
    public OSSubscriptionState subscriptionStatus;
}

public class OneSignal
{
    public enum OSInFocusDisplayOption { None }

    /// <summary>Every call that the SDK was given in this run.</summary>
    public static readonly Recorder record = new Recorder("OneSignal");

    class State
    {
        public OSInFocusDisplayOption display;
        public Action<OSPermissionStateChanges> permission;
        public Action<OSSubscriptionStateChanges> subscription;
        public readonly OSSubscriptionState subscribed = new OSSubscriptionState { subscribed = true };
        public readonly Dictionary<string, object> tags = new Dictionary<string, object>();
    }
    static readonly PerRun<State> run = new PerRun<State>();
    static State Current { get { return run.Value; } }

    /// <summary>The tags sent and not deleted in this run.</summary>
    public static Dictionary<string, object> Tags { get { return Current.tags; } }

    public class UnityBuilder
    {
        internal string appId;
        /// <summary>
        /// The handler is dropped, so the game never gets a notification-opened result, unlike the
        /// SDK, which calls it when a notification is opened.
        /// </summary>
        public UnityBuilder HandleNotificationOpened(Action<OSNotificationOpenedResult> handler) { return this; }
        public void EndInit()
        {
            // The player id and push token are fresh GUIDs made at each init, not ids handed out
            // by the OneSignal service.
            Current.subscribed.userId = Guid.NewGuid().ToString();
            Current.subscribed.pushToken = Guid.NewGuid().ToString("N");
            record.Add("init " + appId + ", player " + Current.subscribed.userId);
        }
    }

    public static UnityBuilder StartInit(string appId) { return new UnityBuilder { appId = appId }; }

    public static OSInFocusDisplayOption inFocusDisplayType
    {
        get { return Current.display; }
        set { Current.display = value; record.Add("in focus display " + value); }
    }

    public static event Action<OSPermissionStateChanges> permissionObserver { add { Current.permission += value; } remove { Current.permission -= value; } }
    public static event Action<OSSubscriptionStateChanges> subscriptionObserver { add { Current.subscription += value; } remove { Current.subscription -= value; } }

    public static OSPermissionSubscriptionState GetPermissionSubscriptionState()
    {
        // Permission always reads Authorized here, whatever the device would report.
        return new OSPermissionSubscriptionState
        {
            permissionStatus = new OSPermissionState { status = OSNotificationPermission.Authorized },
            subscriptionStatus = Copy(Current.subscribed),
        };
    }

    static OSSubscriptionState Copy(OSSubscriptionState s) { return new OSSubscriptionState { userId = s.userId, pushToken = s.pushToken, subscribed = s.subscribed }; }

    public static void SetSubscription(bool enable)
    {
        record.Add("subscription " + enable);
        if (Current.subscribed.subscribed == enable) return;
        var changes = new OSSubscriptionStateChanges { from = Copy(Current.subscribed) };
        Current.subscribed.subscribed = enable;
        changes.to = Copy(Current.subscribed);
        var observers = Current.subscription;
        Engine.Post(() => observers?.Invoke(changes));
    }

    public static void SendTag(string key, string value)
    {
        Current.tags[key] = value;
        record.Add("send tag " + key + " = " + value);
    }

    public static void DeleteTag(string key)
    {
        Current.tags.Remove(key);
        record.Add("delete tag " + key);
    }

    public static void GetTags(Action<Dictionary<string, object>> tagsReceived)
    {
        var tags = new Dictionary<string, object>(Current.tags);
        Engine.Post(() => tagsReceived(tags));
    }

    /// <summary>
    /// Only records the call; no shown notification is taken off the tray, as the SDK would do.
    /// </summary>
    public static void ClearOneSignalNotifications() { record.Add("clear notifications"); }
}
