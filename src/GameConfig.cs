using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Server addresses and web pages of the profile that TestVars.server names ("real" unless
/// changed), read from GameConfig.json beside the game. "{port}" in an address becomes the port:
/// NOVEL_SERVER_PORT if set, else the file's port.
/// </summary>
public class GameConfig
{
    public string GET_URL;
    public string POST_URL;
    public string SERVICE_URL;
    public string PRIVACY_URL;
    public string PRIVACY_CONSIGNMENT_URL;
    public string ASSET_URL;
    public string BLOG_URL;
    public string DOCLIST_ID;
    public bool USE_LOG_CONSOLE;

    private class SettingsFile
    {
        public int port;
        public Dictionary<string, GameConfig> profiles;
    }

    private static GameConfig instance;
    private static string instanceProfile;

    public static string PROFILE
    {
        get { return TestVars.server.Value; }
    }

    /// <summary>
    /// Read again when the profile has changed since the last read.
    /// </summary>
    public static GameConfig Instance
    {
        get
        {
            if (instance == null || instanceProfile != PROFILE)
            {
                instanceProfile = PROFILE;
                instance = Load(instanceProfile);
            }
            return instance;
        }
    }

    public static bool IsReal()
    {
        return PROFILE == "real";
    }

    public static string GetGetUrl()
    {
        return Instance.GET_URL;
    }

    public static string GetPostUrl()
    {
        return Instance.POST_URL;
    }

    private static GameConfig Load(string profile)
    {
        var path = Path.Combine(AppContext.BaseDirectory, "GameConfig.json");
        var text = File.ReadAllText(path);

        int port;
        if (!int.TryParse(Environment.GetEnvironmentVariable("NOVEL_SERVER_PORT"), out port))
        {
            port = JsonConvert.DeserializeObject<SettingsFile>(text).port;
        }
        var settings = JsonConvert.DeserializeObject<SettingsFile>(text.Replace("{port}", port.ToString()));

        GameConfig config;
        if (!settings.profiles.TryGetValue(profile, out config))
        {
            Debug.LogError("GameConfig: no profile " + profile);
            config = settings.profiles["real"];
        }
        return config;
    }
}
