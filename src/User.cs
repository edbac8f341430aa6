using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The account: wallet, heart timer, opened novels, social links, policy agreements, rewards and
/// event purchases. Saved whole with BinaryFormatter in local mode, synced from the server's answers
/// otherwise.
/// </summary>
[Serializable]
public class User
{
    [NonSerialized]
    private UnityEvent userEvent;
    public UnityEvent UserEvent
    {
        get
        {
            if (userEvent == null)
            {
                userEvent = new UnityEvent();
            }
            return userEvent;
        }
    }

    [SerializeField]
    private int heart;
    public int Heart
    {
        get
        {
            return heart;
        }
    }
    [SerializeField]
    private int diamond;
    public int Diamond
    {
        get
        {
            return diamond;
        }
    }
    /// <summary>
    /// DateTime ticks (local time) of the next heart; 0 when no heart is on the way.
    /// </summary>
    [SerializeField]
    private long nextHeartChargeDate;
    public long NextHeartChargeDate
    {
        get
        {
            return nextHeartChargeDate;
        }
    }
    [SerializeField]
    private List<int> novels = new List<int>();
    public List<int> Novels
    {
        get
        {
            return novels;
        }
    }
    [SerializeField]
    private bool facebookLinked;
    public bool FacebookLinked
    {
        get
        {
            return facebookLinked;
        }
    }
    [SerializeField]
    private bool googleLinked;
    public bool GoogleLinked
    {
        get
        {
            return googleLinked;
        }
    }
    [SerializeField]
    private bool naverLinked;
    public bool NaverLinked
    {
        get
        {
            return naverLinked;
        }
    }
    /// <summary>
    /// The policy versions agreed to (0 = none), compared with ConfigTable's; night push is 1 or 0.
    /// </summary>
    [SerializeField]
    private int policyService;
    public int PolicyService
    {
        get
        {
            return policyService;
        }
    }
    [SerializeField]
    private int policyPrivacy;
    public int PolicyPrivacy
    {
        get
        {
            return policyPrivacy;
        }
    }
    [SerializeField]
    private int policyPrivacyConsignment;
    public int PolicyPrivacyConsignment
    {
        get
        {
            return policyPrivacyConsignment;
        }
    }
    [SerializeField]
    private int policyNightPush;
    public int PolicyNightPush
    {
        get
        {
            return policyNightPush;
        }
    }
    /// <summary>
    /// Reward event id to the days ("yyyy-MM-dd") its reward was taken.
    /// </summary>
    [SerializeField]
    private Dictionary<string, List<string>> rewardHistory = new Dictionary<string, List<string>>();
    public Dictionary<string, List<string>> RewardHistory
    {
        get
        {
            return rewardHistory;
        }
    }
    /// <summary>
    /// Event group index to the shop indexes bought in it.
    /// </summary>
    [SerializeField]
    private Dictionary<int, List<int>> eventPurchases = new Dictionary<int, List<int>>();
    /// <summary>
    /// What the last coupon gave (heart, diamond, novels{index:{items}}), until the reward popup
    /// has shown it; empty otherwise.
    /// </summary>
    [NonSerialized]
    private JSONNode couponReward;
    public JSONNode CouponReward
    {
        get
        {
            if (couponReward == null)
            {
                couponReward = new JSONObject();
            }
            return couponReward;
        }
    }

    public void AddDiamond(int amount)
    {
        diamond += amount;
        userEvent?.Invoke();
    }

    public void AddHeart(int amount)
    {
        heart += amount;
        userEvent?.Invoke();
    }

    public bool IsOpen(int novelIndex)
    {
        return novels.IndexOf(novelIndex) >= 0;
    }

    public void OpenNovel(int novelIndex)
    {
        if (!IsOpen(novelIndex))
        {
            novels.Add(novelIndex);
        }
    }

    /// <summary>
    /// Local mode: an agreed policy takes the version that the config asks for.
    /// </summary>
    public void UpdateAgree(bool service, bool privacy, bool privacyConsignment, bool nightPush)
    {
        policyService = service ? Singleton<ConfigTable>.Instance.GetIntVal("PolicyService") : 0;
        policyPrivacy = privacy ? Singleton<ConfigTable>.Instance.GetIntVal("PolicyPrivacy") : 0;
        policyPrivacyConsignment = privacyConsignment ? Singleton<ConfigTable>.Instance.GetIntVal("PolicyPrivacyConsignment") : 0;
        policyNightPush = nightPush ? 1 : 0;
    }

    public bool IsBought(int shopIndex, int groupIndex)
    {
        List<int> list;
        return eventPurchases.TryGetValue(groupIndex, out list) && list.IndexOf(shopIndex) >= 0;
    }

    public void ClearCouponReward()
    {
        couponReward = null;
    }

    /// <summary>
    /// Applies the keys that the answer holds and keeps the rest. Returns true when the hearts or
    /// their timer changed, so the "hearts full" notification is set again.
    /// </summary>
    public bool SyncWithJson(JSONNode data)
    {
        int prevHeart = heart;
        long prevCharge = nextHeartChargeDate;
        if (data["heart"] != null)
        {
            heart = data["heart"].AsInt;
        }
        if (data["diamond"] != null)
        {
            diamond = data["diamond"].AsInt;
        }
        if (data["nextHeartChargeDate"] != null)
        {
            DateTime date;
            nextHeartChargeDate = DateTime.TryParse((string)data["nextHeartChargeDate"], out date) ? date.Ticks : 0;
        }
        if (data["novels"] != null)
        {
            foreach (string key in data["novels"].Keys)
            {
                OpenNovel(int.Parse(key));
            }
        }
        if (data["facebookLinked"] != null)
        {
            facebookLinked = data["facebookLinked"].AsBool;
        }
        if (data["googleLinked"] != null)
        {
            googleLinked = data["googleLinked"].AsBool;
        }
        if (data["naverLinked"] != null)
        {
            naverLinked = data["naverLinked"].AsBool;
        }
        JSONNode policies = data["policies"];
        if (policies != null)
        {
            policyService = policies["PolicyService"].AsInt;
            policyPrivacy = policies["PolicyPrivacy"].AsInt;
            policyPrivacyConsignment = policies["PolicyPrivacyConsignment"].AsInt;
            policyNightPush = policies["PolicyNightPush"].AsInt;
        }
        if (data["rewardHistory"] != null)
        {
            rewardHistory.Clear();
            foreach (KeyValuePair<string, JSONNode> pair in data["rewardHistory"])
            {
                JSONArray days = pair.Value.AsArray;
                rewardHistory[pair.Key] = new List<string>();
                for (int i = 0; i < days.Count; i++)
                {
                    rewardHistory[pair.Key].Add(days[i].Value);
                }
            }
        }
        if (data["eventPurchases"] != null)
        {
            eventPurchases.Clear();
            foreach (KeyValuePair<string, JSONNode> pair in data["eventPurchases"])
            {
                JSONArray shops = pair.Value.AsArray;
                List<int> list = new List<int>();
                for (int i = 0; i < shops.Count; i++)
                {
                    list.Add(shops[i].AsInt);
                }
                eventPurchases[int.Parse(pair.Key)] = list;
            }
        }
        if (data["couponReward"] != null)
        {
            couponReward = data["couponReward"];
        }
        userEvent?.Invoke();
        return heart != prevHeart || nextHeartChargeDate != prevCharge;
    }
}
