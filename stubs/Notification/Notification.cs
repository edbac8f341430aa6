// Stand-in for the local notification plug-in (Garroren.Libs): keeps the notifications scheduled in
// this run until they are cancelled, and records and logs every call.
using System.Collections.Generic;
using UnityEngine;

namespace Garroren.Libs
{
    public class NotificationData
    {
        public int id, delayMilliseconds;
        public string smallIcon, title, text;
        public bool autoCancel;

        public override string ToString() { return id + " '" + title + "' '" + text + "' in " + delayMilliseconds / 1000 + "s"; }

        public class Builder
        {
            readonly NotificationData data = new NotificationData();
            public Builder(int id) { data.id = id; }
            public Builder SetSmallIcon(string icon) { data.smallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { data.title = title; return this; }
            public Builder SetContentText(string text) { data.text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { data.autoCancel = autoCancel; return this; }
            public Builder SetDelay(int milliseconds) { data.delayMilliseconds = milliseconds; return this; }
            public NotificationData Build() { return data; }
        }
    }

    public class Notification
    {
        static readonly PerRun<Notification> run = new PerRun<Notification>();
        public static Notification Instance { get { return run.Value; } }

        /// <summary>Every call that the plug-in was given in this run.</summary>
        public static readonly Recorder record = new Recorder("Notification");

        /// <summary>The notifications waiting for their time; one of the same id replaces the earlier one.</summary>
        public readonly List<NotificationData> scheduled = new List<NotificationData>();

        public void SetLocalNotification(NotificationData data)
        {
            scheduled.RemoveAll(n => n.id == data.id);
            scheduled.Add(data);
            record.Add("schedule " + data);
        }

        public void CancelAllScheduleNotifications()
        {
            scheduled.Clear();
            record.Add("cancel all scheduled");
        }

        /// <summary>Takes the shown notifications off the tray; none are shown here.</summary>
        public void ClearAllLocalNotifications() { record.Add("clear shown"); }
    }
}
