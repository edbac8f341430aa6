/*
 * Manages notifications through two channels: OneSignal remote push and a local Notification
 * scheduler. Init must run first, because it sets _notification, which the local scheduling,
 * cancelling and clearing methods use. _subscribed is filled by a one-time query at startup and
 * then updated by the subscription observer. The user's night-push consent is mirrored to
 * OneSignal as a tag, and it also decides whether a heart-full reminder may fire at night.
 */
using System.Collections.Generic;
using UnityEngine;

using Garroren.Libs;
using System;

public class PushManager : Singleton<PushManager>
{    
    private Notification _notification = null;


    public bool _subscribed = true;
    public void Init()
    {
        // OneSignal Initialization
        OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID")
            .HandleNotificationOpened(HandleNotificationOpened).EndInit();

        // With None, OneSignal does not display notifications that arrive while the app is in the
        // foreground.
        OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.None;

        OneSignal.permissionObserver += OneSignal_permissionObserver;
        OneSignal.subscriptionObserver += OneSignal_subscriptionObserver;

        // Observers fire only on later changes, so the current state is read once here.
        GetPermissionSubscriptionState();

        _notification = Notification.Instance;

        // Both local and OneSignal notifications already in the tray are cleared on each start.
        _notification.ClearAllLocalNotifications();

        ClearOneSignalNotifications();
    }

    // Gets called when a user opens a notification
    private static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
    }

    // Gets called when a user chooses from the prompt
    // Gets called when a user changes the settings manually in the app or OS
    void OneSignal_permissionObserver(OSPermissionStateChanges stateChanges)
    {
        // The accept and decline messages are logged only for the first decision, which moves from
        // NotDetermined.
        if (stateChanges.from.status == OSNotificationPermission.NotDetermined)
        {
            if (stateChanges.to.status == OSNotificationPermission.Authorized)
                Debug.Log("Thanks for accepting notifications!");
            else if (stateChanges.to.status == OSNotificationPermission.Denied)
                Debug.Log("Notifications not accepted. You can turn them on later under your device settings.");
        }

        Debug.Log("stateChanges.to.status: " + stateChanges.to.status);
    }

    // Gets called when the user's subscription changes.
    void OneSignal_subscriptionObserver(OSSubscriptionStateChanges stateChanges)
    {
        Debug.Log("stateChanges: " + stateChanges);
        Debug.Log("stateChanges.to.userId: " + stateChanges.to.userId);
        Debug.Log("stateChanges.to.subscribed: " + stateChanges.to.subscribed);
        _subscribed = stateChanges.to.subscribed;
    }

    public void GetPermissionSubscriptionState()
    {
        var status = OneSignal.GetPermissionSubscriptionState();
        Debug.Log("status.permissionStatus.status = " + status.permissionStatus.status);
        Debug.Log("stateChanges.to.userId: " + status.subscriptionStatus.userId);
        Debug.Log("stateChanges.to.pushToken: " + status.subscriptionStatus.pushToken);
        Debug.Log("stateChanges.to.subscribed: " + status.subscriptionStatus.subscribed);
        _subscribed = status.subscriptionStatus.subscribed;
    }

    void TagsReceived(Dictionary<string, object> tags)
    {
        Debug.Log("- user push tags");
        foreach (var it in tags)
        {
            Debug.Log(it.Key + ":" + it.Value);
        }
    }

    public void SetSubscription(bool join)
    {
        OneSignal.SetSubscription(join);
    }


    public void SetNightPush()
    {
        // Copies the stored consent to the OneSignal tag through the overload below.
        if(Singleton<UserManager>.Instance.IsAgreePolicyNightPush())
        {
            SetNightPush(true);
        }
        else
        {
            SetNightPush(false);
        }
    }

    /// <summary>
    /// 밤에는 푸시 보내지 않기
    /// </summary>
    /// <param name="join"></param>
    public void SetNightPush(bool join)
    {
        if (join)
        {
            // Allowed users carry the tag NightPush=ok; for others the tag is removed. The tags
            // are then fetched and logged.
            OneSignal.SendTag("NightPush", "ok");
        }
        else
        {
            OneSignal.DeleteTag("NightPush");
        }

        OneSignal.GetTags(TagsReceived);
    }

    public void ClearOneSignalNotifications()
    {
        OneSignal.ClearOneSignalNotifications();
    }

    public void CancelAllNotification()
    {
        _notification.CancelAllScheduleNotifications();
    }

    /// <summary>
    /// 하트 푸시noti
    /// 계산 기준 현재시간 + 남은시간
    /// </summary>
    public void HeartNotificationUpdate()
    {
        // Every pending local notification is cancelled first, so at most one heart reminder stays
        // scheduled, and none stays scheduled once hearts are full.
        CancelAllNotification();

        if(Singleton<UserManager>.Instance.User.Heart < ConfigTable.MaxRechargeHeart)
        {
            var remain = ConfigTable.MaxRechargeHeart - Singleton<UserManager>.Instance.User.Heart;
            var fullDateTime = DateTime.Now;

            // NextHeartChargeDate holds ticks. When it is 0 or less, the countdown starts from
            // now.
            if (Singleton<UserManager>.Instance.User.NextHeartChargeDate > 0)
            {
                var ticksToNextCharge = Singleton<UserManager>.Instance.User.NextHeartChargeDate - DateTime.Now.Ticks;
                fullDateTime = fullDateTime.AddTicks(ticksToNextCharge);
            }

            // The first missing heart arrives at the next charge, and each further one takes
            // HeartChargeTime minutes. Example: Max 5, Heart 2, next charge in 4 minutes,
            // HeartChargeTime 10 gives 4 + 2×10 = 24 minutes from now.
            if (remain > 1)
                fullDateTime = fullDateTime.AddMinutes((remain - 1) * ConfigTable.HeartChargeTime);

            // Hours 22 through 7 count as night. A full time in that window is not scheduled
            // unless the user agreed to night pushes.
            if (fullDateTime.Hour > 21 || fullDateTime.Hour < 8)
            {
                if (!Singleton<UserManager>.Instance.IsAgreePolicyNightPush())
                    return;
            }

            // Convert.ToInt32 rounds TotalSeconds to the nearest whole second.
            var span = fullDateTime - System.DateTime.Now;

            // send..
            SendNotification(LocaleTable.GetString("push_client_heratfull_title"), LocaleTable.GetString("push_client_heratfull_text"), Convert.ToInt32(span.TotalSeconds));
        }
    }
    

    /// <summary>
    /// noti 발송
    /// </summary>
    public void SendNotification(string title, string text, int sec)
    {
        // The delay is given in seconds and passed to SetDelay in milliseconds, so 24 minutes
        // becomes 1440 × 1000.
        NotificationData.Builder builder = new NotificationData.Builder(1).SetSmallIcon("notify_icon")
            .SetContentTitle(title)
            .SetContentText(text)
            .SetAutoCancel(true)
            .SetDelay(sec * 1000);

        _notification.SetLocalNotification(builder.Build());
    }


    public void ClearAllLocalNotifications()
    {
        _notification.ClearAllLocalNotifications();
    }
}
