using System;
using UnityEngine;

/// <summary>
/// Game settings by name (heart recharge, reset prices, episode reward, minimum builds, policy
/// versions). The values that other classes read are copied into the statics after each load.
/// </summary>
public class ConfigTable : Table<ConfigTable, ConfigData, string>
{
    public static int MaxRechargeHeart;
    /// <summary>
    /// Minutes for one heart.
    /// </summary>
    public static int HeartChargeTime;
    public static int ResetEpisodeHeart;
    public static int ResetAllHeart;
    public static int EpisodeEndReward;
    public static int AosMinVersion;
    public static int IosMinVersion;

    protected override string GetFetchApi()
    {
        return "getConfigList";
    }

    protected override void DoAfterLoad()
    {
        MaxRechargeHeart = GetIntVal("MaxRechargeHeart");
        HeartChargeTime = GetIntVal("HeartChargeTime");
        ResetEpisodeHeart = GetIntVal("ResetEpisodeHeart");
        ResetAllHeart = GetIntVal("ResetAllHeart");
        EpisodeEndReward = GetIntVal("EpisodeEndReward");
        AosMinVersion = GetIntVal("AosMinVersion");
        IosMinVersion = GetIntVal("IosMinVersion");
    }

    /// <summary>
    /// 0 for a missing key or a value that is not a number. Reads DataDic directly because
    /// DoAfterLoad runs before IsLoaded is set.
    /// </summary>
    public int GetIntVal(string key)
    {
        ConfigData data;
        if (DataDic == null || !DataDic.TryGetValue(key, out data))
        {
            Debug.LogError("Config not found " + key);
            return 0;
        }

        int value;
        int.TryParse(data.Value, out value);
        return value;
    }
}

[Serializable]
public class ConfigData : IndexData<string>
{
    public string Value;
}
