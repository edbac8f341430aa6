// Stand-in for the store rating box and native alert (PaperPlaneTools.RateBox, Alert): what the game
// asks them to show is recorded and logged; the host may press an alert's button.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PaperPlaneTools
{
    public class RateBox
    {
        static readonly PerRun<RateBox> run = new PerRun<RateBox>();
        public static RateBox Instance { get { return run.Value; } }

        public static string GetStoreUrl(string appleId, string androidPackageName)
        {
            return Application.platform == RuntimePlatform.IPhonePlayer
                ? "itms-apps://itunes.apple.com/app/id" + appleId
                : "market://details?id=" + androidPackageName;
        }

        public string RateUrl { get; private set; }
        public void Init(string rateUrl, object conditions = null, object textSettings = null, object settings = null) { RateUrl = rateUrl; }

        /// <summary>Every prompt shown: its title, message and button labels.</summary>
        public readonly List<string[]> shown = new List<string[]>();
        public bool Show(string title, string message, string rateButton, string postponeButton, string rejectButton = null)
        {
            var prompt = new[] { title, message, rateButton, postponeButton, rejectButton }.Where(s => s != null).ToArray();
            shown.Add(prompt);
            Debug.Log("[RateBox] " + string.Join(" | ", prompt));
            return true;
        }
    }

    public class Alert
    {
        static readonly PerRun<List<Alert>> shownAlerts = new PerRun<List<Alert>>();
        /// <summary>The alerts shown in this run, newest last.</summary>
        public static List<Alert> shown { get { return shownAlerts.Value; } }

        public Alert(string title, string message) { this.title = title; this.message = message; }
        public readonly string title, message;
        public readonly List<(string label, Action action)> buttons = new List<(string, Action)>();

        public Alert SetPositiveButton(string label, Action action) { buttons.Add((label, action)); return this; }
        public Alert Show()
        {
            shown.Add(this);
            Debug.Log("[Alert] " + title + " | " + message + " | " + string.Join(" | ", buttons.Select(b => b.label)));
            return this;
        }

        /// <summary>The player presses the button of that label.</summary>
        public void Press(string label) { buttons.First(b => b.label == label).action?.Invoke(); }
    }
}
