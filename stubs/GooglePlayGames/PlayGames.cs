// Stand-in for Google Play Games sign-in (GooglePlayGames): the platform signs in on the frame loop
// and hands out a stand-in ID token when the configuration asked for one; a test may make it cancel.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        internal bool requestIdToken;

        public class Builder
        {
            readonly PlayGamesClientConfiguration config = new PlayGamesClientConfiguration();
            public Builder RequestIdToken() { config.requestIdToken = true; return this; }
            public PlayGamesClientConfiguration Build() { return config; }
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        /// <summary>The platform lives as long as the process (the game sets it up once per process);
        /// a sign-in lasts one run.</summary>
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        class Session { public bool cancel, authenticated; }
        static readonly PerRun<Session> session = new PerRun<Session>();

        /// <summary>Set by a test: the person backs out of the sign-in, so it fails.</summary>
        public static bool CancelSignIn { get { return session.Value.cancel; } set { session.Value.cancel = value; } }
        public static bool DebugLogEnabled { get; set; }

        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration();
        bool active;

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { Instance.config = configuration; }
        public static PlayGamesPlatform Activate() { Instance.active = true; return Instance; }

        public bool IsAuthenticated() { return session.Value.authenticated; }

        public string GetIdToken() { return IsAuthenticated() && config.requestIdToken ? "google-stand-in-id-token" : null; }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            if (DebugLogEnabled) Debug.Log("[GooglePlayGames] authenticate, silent " + silent);
            var run = session.Value;
            Engine.Post(() => callback(run.authenticated = active && !run.cancel));
        }

        public void SignOut() { session.Value.authenticated = false; }
    }
}
