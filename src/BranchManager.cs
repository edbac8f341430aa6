/*
 * Fans app analytics events out, through one singleton, to up to three services: Branch
 * attribution, Amplitude and Firebase Analytics. Init must run first. It starts the Branch
 * session, begins the asynchronous Firebase dependency check and sets up the Amplitude instance.
 * The check's result is kept in fbInit, and every Firebase call below is skipped while that flag
 * is false, so events sent before the check finishes reach only Branch and Amplitude. Most Send
 * methods send the same event name and values to each service, but a few send only to Amplitude
 * and Firebase, and one purchase overload sends only to Amplitude.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Firebase;
using Firebase.Analytics;

public class BranchManager : Singleton<BranchManager>
{
    /// <summary>
    /// Set only from the Firebase dependency-check continuation. It stays false until that check
    /// reports Available, and is set back to false on any other status.
    /// </summary>
    bool fbInit = false;
    /// <summary>
    /// The order is: register the Branch session callback, start the Firebase check without waiting
    /// for it, then configure Amplitude with logging on. Later methods use the same
    /// Amplitude.Instance that is configured here.
    /// </summary>
    public void Init()
    {
        Branch.initSession(CallbackWithBranchUniversalObject);
        CheckFirebase();

        Amplitude amplitude = Amplitude.Instance;
        amplitude.logging = true;
        amplitude.init ("YOUR_AMPLITUDE_API_KEY");

        Debug.Log(SystemInfo.graphicsDeviceVersion);
    }

    /// <summary>
    /// Logs either the Branch error or every key and value of the returned parameters, printing
    /// each value with ToString.
    /// </summary>
    public void CallbackWithParams(Dictionary<string, object> parameters, string error)
    {
        if (error != null)
        {
            Debug.Log("Branch Error: " + error);
        }
        else
        {
            Debug.Log("- Branch initialization completed: ");
            foreach (string key in parameters.Keys)
            {
                Debug.Log(key + " : " + parameters[key].ToString());
            }
        }
    }

    /// <summary>
    /// Session callback passed to Branch.initSession in Init. On success it writes the universal
    /// object and link properties to the log as JSON. On error it logs the message as an error.
    /// </summary>
    private void CallbackWithBranchUniversalObject(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error)
    {
        if (error != null)
        {
            Debug.LogError("Branch Error: " + error);
        }
        else
        {
            Debug.Log("- Branch initialization completed: ");
            Debug.Log("Universal Object: " + universalObject.ToJsonString());
            Debug.Log("Link Properties: " + linkProperties.ToJsonString());
        }
    }

    private void CheckFirebase()
    {
        // The continuation runs when the check finishes, after Init has already returned, so
        // fbInit may turn true only after the first events have been sent.
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
            var dependencyStatus = task.Result;
            if (dependencyStatus == DependencyStatus.Available)
            {
                // Set a flag here to indicate whether Firebase is ready to use by your app.
                fbInit = true;
                Debug.Log("Firebase available");
            }
            else
            {
                Debug.LogError(String.Format(
                  "Could not resolve all Firebase dependencies: {0}", dependencyStatus));
                // Firebase Unity SDK is not safe to use here.
                fbInit = false;
            }
        });
    }

    /// <summary>
    /// The BranchInstall preference records that Install was sent. On the first call with no stored
    /// value it is set to 1 and Install is sent before App_launch. Every later call sends only
    /// App_launch, unless player prefs are cleared.
    /// </summary>
    public void Launch()
    {
        if (PlayerPrefs.GetInt("BranchInstall", 0) == 0)
        {
            PlayerPrefs.SetInt("BranchInstall", 1);
            SendEvent("Install");
        }

        SendEvent("App_launch");
    }

    /// <summary>
    /// Gives the same id to Branch, to Amplitude and, once Firebase is ready, to Firebase.
    /// PushManager's SetNightPush is called after the identities are set.
    /// </summary>
    public void Login(string id)
    {
        Branch.setIdentity(id);

        Amplitude amplitude = Amplitude.Instance;
        amplitude.setUserId(id);
        if(fbInit)
        {
            FirebaseAnalytics.SetUserId(id);
        }

        PushManager.Instance.SetNightPush();
    }

    /// <summary>
    /// Plain event with no properties, sent under the same name to all three services. Launch uses
    /// it for Install and App_launch.
    /// </summary>
    public void SendEvent(string eventName)
    {
        BranchEvent branchEvent = new BranchEvent(eventName);
        branchEvent.SetAffiliation("maybe");
        Branch.sendEvent(branchEvent);

        Amplitude amplitude = Amplitude.Instance;
        amplitude.logEvent (eventName);
        if(fbInit)
        {
            FirebaseAnalytics.LogEvent(eventName);
        }
    }

    /// <summary>
    /// Branch gets the value as attribute_sub1 and Amplitude as a value property. Firebase gets a
    /// parameter whose name and value are both the given string.
    /// </summary>
    public void SendSelectLoginEvent(string value)
    {
        BranchEvent branchEvent = new BranchEvent("Select_Login");
        branchEvent.SetAffiliation("maybe");
        branchEvent.AddCustomData("attribute_sub1", value);
        Branch.sendEvent(branchEvent);
Amplitude amplitude = Amplitude.Instance;
        amplitude.logEvent ("Select_Login", new Dictionary<string, object>()
        {
            { "value", value }
        });
        if(fbInit)
        {
            FirebaseAnalytics.LogEvent("Select_Login",
              new Parameter(value, value));
        }
    }

    /// <summary>
    /// Branch gets location as attribute_sub2 and value as content_type. Amplitude and Firebase use
    /// the keys location and value.
    /// </summary>
    public void SendSelectStoreEvent(string location, string value)
    {
        BranchEvent branchEvent = new BranchEvent("Select_Store");
        branchEvent.SetAffiliation("maybe");
        branchEvent.AddCustomData("attribute_sub2", location);
        branchEvent.AddCustomData("content_type", value);
        Branch.sendEvent(branchEvent);
Amplitude amplitude = Amplitude.Instance;
        amplitude.logEvent ("Select_Store", new Dictionary<string, object>()
        {
            { "location", location },
            { "value", value }
        });
        if(fbInit)
        {
            FirebaseAnalytics.LogEvent("Select_Store",
              new Parameter("location", location),
              new Parameter("value", value));
        }
    }

    /// <summary>
    /// Episode is optional. When it is null, all three services get only content_id; otherwise it
    /// is also sent as value.
    /// </summary>
    public void SendContenEvent(string eventName, string contentId, string episode = null)
    {
        BranchEvent branchEvent = new BranchEvent(eventName);
        branchEvent.SetAffiliation("maybe");
        branchEvent.AddCustomData("content_id", contentId);
        if(episode != null)
            branchEvent.AddCustomData("value", episode);
        Branch.sendEvent(branchEvent);
Amplitude amplitude = Amplitude.Instance;
        if(episode != null)
        {
            amplitude.logEvent (eventName, new Dictionary<string, object>()
            {
                { "content_id", contentId },
                { "value", episode }
            });
            if(fbInit)
            {
                FirebaseAnalytics.LogEvent(eventName,
                  new Parameter("content_id", contentId),
                  new Parameter("value", episode));
            }
        }
        else
        {
            amplitude.logEvent (eventName, new Dictionary<string, object>()
            {
                { "content_id", contentId }
            });
            if(fbInit)
            {
                FirebaseAnalytics.LogEvent(eventName,
                new Parameter("content_id", contentId));
            }
        }
    }

    public void SendContenLevelEvent(string eventName, string contentId, string level)
    {
        BranchEvent branchEvent = new BranchEvent(eventName);
        branchEvent.SetAffiliation("maybe");
        branchEvent.AddCustomData("content_id", contentId);
        branchEvent.AddCustomData("level", level);
        Branch.sendEvent(branchEvent);
Amplitude amplitude = Amplitude.Instance;
        amplitude.logEvent (eventName, new Dictionary<string, object>()
        {
            { "content_id", contentId },
            { "level", level }
        });
        if(fbInit)
        {
            FirebaseAnalytics.LogEvent(eventName,
              new Parameter("content_id", contentId),
              new Parameter("level", level));
        }
    }

    /// <summary>
    /// Branch receives its standard ACHIEVE_LEVEL event type, while Amplitude and Firebase receive
    /// the custom name Achieved_Level. All three get content_id and level.
    /// </summary>
    public void SendEpisodeEndEvent(string contentId, string level)
    {
        BranchEvent branchEvent = new BranchEvent(BranchEventType.ACHIEVE_LEVEL);
        branchEvent.SetAffiliation("maybe");
        branchEvent.AddCustomData("content_id", contentId);
        branchEvent.AddCustomData("level", level);
        Branch.sendEvent(branchEvent);
Amplitude amplitude = Amplitude.Instance;
        amplitude.logEvent ("Achieved_Level", new Dictionary<string, object>()
        {
            { "content_id", contentId },
            { "level", level }
        });
        if(fbInit)
        {
            FirebaseAnalytics.LogEvent("Achieved_Level",
              new Parameter("content_id", contentId),
              new Parameter("level", level));
        }
    }

    /// <summary>
    /// Purchase event sent to Branch only, with currency, revenue, transaction id and an optional
    /// content_type.
    /// </summary>
    public void SendPurchaseEvent(string transactionID, string currencyCode, string price, int type)
    {
        BranchEvent branchEvent = new BranchEvent(BranchEventType.PURCHASE);
        branchEvent.SetAffiliation("maybe");
        Debug.Log("TransactionID = " + transactionID);

        // Enum.Parse needs currencyCode to match a BranchCurrencyType member name,
        // case-sensitively. Any other string throws before anything is sent.
        BranchCurrencyType currencyType = (BranchCurrencyType)Enum.Parse(typeof(BranchCurrencyType), currencyCode);
        Debug.Log("currencyType = " + currencyType.ToString());
        Debug.Log("price = " + price);
        // float.Parse reads price in the current culture's number format and throws on text it
        // cannot parse. For example, "4.99" gives 4.99f where the decimal separator is a period.
        float fPrice = float.Parse(price);
        Debug.Log("fPrice = " + fPrice.ToString());

        branchEvent.SetCurrency(currencyType);
        branchEvent.SetRevenue(fPrice);
        branchEvent.SetTransactionID(transactionID);
        // Only Heart, Diamond and Cash add content_type, and Cash is labelled event. Any other
        // type sends the purchase without it.
        switch(type)
        {
            case IAP_TABLE_TYPE.Heart:
                branchEvent.AddCustomData("content_type", "heart");
                break;

            case IAP_TABLE_TYPE.Diamond:
                branchEvent.AddCustomData("content_type", "diamond");
                break;

            case IAP_TABLE_TYPE.Cash:
                branchEvent.AddCustomData("content_type", "event");
                break;
        }
        Branch.sendEvent(branchEvent);
    }

    /// <summary>
    /// Overload that records revenue in Amplitude only, with quantity fixed at 1. Price is parsed
    /// as a double, so a non-numeric string throws before anything is logged.
    /// </summary>
    public void SendPurchaseEvent(string sku, string price, string receipt, string signature = null)
    {
        double _price = double.Parse(price);
        Amplitude amplitude = Amplitude.Instance;
        amplitude.logRevenue(sku, 1, _price, receipt, signature);
    }

    /// <summary>
    /// Only Amplitude and Firebase receive this event; nothing goes to Branch.
    /// </summary>
    public void SendSelectEvent(string eventName, string contentId)
    {
Amplitude amplitude = Amplitude.Instance;
        amplitude.logEvent (eventName, new Dictionary<string, object>()
        {
            { "content_id", contentId }
        });
        if(fbInit)
        {
            FirebaseAnalytics.LogEvent(eventName,
            new Parameter("content_id", contentId));
        }
    }

    public void SendRecommendProductEvent(string contentId, string productId)
    {
        Amplitude amplitude = Amplitude.Instance;
        amplitude.logEvent ("Recommend_Product", new Dictionary<string, object>()
        {
            { "content_id", contentId },
            { "productId", productId }
        });
        if(fbInit)
        {
            FirebaseAnalytics.LogEvent("Recommend_Product",
              new Parameter("content_id", contentId),
              new Parameter("productId", productId));
        }
    }

    /// <summary>
    /// Sent only to Amplitude and Firebase. Recommend is no unless the caller passes a value.
    /// </summary>
    public void SendSelectProductEvent(string productId, string recommend = "no")
    {
        Amplitude amplitude = Amplitude.Instance;
        amplitude.logEvent ("Select_Product", new Dictionary<string, object>()
        {
            { "productId", productId },
            { "recommend", recommend }
        });
        if(fbInit)
        {
            FirebaseAnalytics.LogEvent("Select_Product",
              new Parameter("productId", productId),
              new Parameter("recommend", recommend));
        }
    }

    /// <summary>
    /// Hearts take precedence in the Branch custom data. With heart 3 and diamond 5, Branch gets
    /// content_type heart and quantity 3. Diamonds are used only when heart is 0 or less, and with
    /// both at 0 Branch gets neither field. Amplitude and Firebase always get type, heart and
    /// diamond as given.
    /// </summary>
    public void SendSpendMoneyEvent(string contentId, string where, int type, int heart, int diamond)
    {
        BranchEvent branchEvent = new BranchEvent("Spend_Money");
        branchEvent.SetAffiliation("maybe");
        branchEvent.AddCustomData("content_id", contentId);
        branchEvent.AddCustomData("attribute_sub1", where);
        if(heart > 0)
        {
            branchEvent.AddCustomData("content_type", "heart");
            branchEvent.AddCustomData("quantity", heart.ToString());
        }
        else if(diamond > 0)
        {
            branchEvent.AddCustomData("content_type", "diamond");
            branchEvent.AddCustomData("quantity", diamond.ToString());
        }
        Branch.sendEvent(branchEvent);
Amplitude amplitude = Amplitude.Instance;
        amplitude.logEvent ("Spend_Money", new Dictionary<string, object>()
        {
            { "content_id", contentId },
            { "where", where },
            { "type", type },
            { "heart", heart },
            { "diamond", diamond }
        });
        if(fbInit)
        {
            // Firebase Parameter takes integers as long, so each int is cast.
            FirebaseAnalytics.LogEvent("Spend_Money",
              new Parameter("content_id", contentId),
              new Parameter("where", where),
              new Parameter("type", (long)type),
              new Parameter("heart", (long)heart),
              new Parameter("diamond", (long)diamond));
        }
    }

    /// <summary>
    /// Reports a branch choice paid with diamonds as Spend_Money, with where set to selectBranch
    /// and the current episode attached.
    /// </summary>
    public void SendSelectPaidBranchEvent(UserNovel usernovel, int type, int diamond)
    {
        int episode = 0;
        // The episode comes from the novel at NovelLoader's current index. Its last secret episode
        // is used when it is positive; otherwise its read episode is used.
        UserNovel currentNovel = UserManager.Instance.GetNovel(NovelLoader.Instance.GetNovelIndex(), false);
        if(currentNovel.LastReadSecretEpisode > 0)
        {
            episode = currentNovel.LastReadSecretEpisode;
        }
        else
        {
            episode = currentNovel.ReadEpisode;
        }

        BranchEvent branchEvent = new BranchEvent("Spend_Money");
        branchEvent.SetAffiliation("maybe");
        branchEvent.AddCustomData("content_id", usernovel.Index.ToString());
        branchEvent.AddCustomData("attribute_sub1", "selectBranch");
        // When diamond is 0 or less, the method returns here, so nothing is sent to any service.
        if(diamond > 0)
        {
            branchEvent.AddCustomData("content_type", "diamond");
            branchEvent.AddCustomData("quantity", diamond.ToString());
        }
        else
        {
            return;
        }
        branchEvent.AddCustomData("attribute_sub2", episode.ToString());
        Branch.sendEvent(branchEvent);
Amplitude amplitude = Amplitude.Instance;
        amplitude.logEvent ("Spend_Money", new Dictionary<string, object>()
        {
            { "content_id", usernovel.Index.ToString() },
            { "where", "selectBranch" },
            { "type", type },
            { "heart", 0 },
            { "diamond", diamond },
            { "episode", episode }
        });
        if(fbInit)
        {
            FirebaseAnalytics.LogEvent("Spend_Money",
            new Parameter("content_id", usernovel.Index.ToString()),
            new Parameter("where", "selectBranch"),
            new Parameter("type", (long)type),
            new Parameter("heart", 0L),
            new Parameter("diamond", (long)diamond),
            new Parameter("episode", (long)episode));
        }
    }

    /// <summary>
    /// Reports a novel index problem to Amplitude and Firebase only, with both values passed as
    /// strings.
    /// </summary>
    public void NovelIndexErrorEvent(string contentId, string index)
    {
        Amplitude amplitude = Amplitude.Instance;
        amplitude.logEvent ("Novel_Index_Error", new Dictionary<string, object>()
        {
            { "content_id", contentId },
            { "index", index }
        });
        if(fbInit)
        {
            FirebaseAnalytics.LogEvent("Novel_Index_Error",
              new Parameter("content_id", contentId),
              new Parameter("index", index));
        }
    }
}
