// Stand-in for the store rating box and native alert (PaperPlaneTools.RateBox, Alert): an alert stays on
// screen, recorded and logged, until the player's alert step (alert:LABEL) presses one of its buttons, which
// closes it and runs what the game gave that button (the update alert's OK opens the store link); the rating
// box's prompt is such an alert, whose rate button opens the store page and whose other buttons only close it.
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

        /// <summary>The prompt is a native alert: its rate button opens the store page.</summary>
        public bool Show(string title, string message, string rateButton, string postponeButton, string rejectButton = null)
        {
            var alert = new Alert(title, message).SetPositiveButton(rateButton, () => Application.OpenURL(RateUrl));
            foreach (var close in new[] { postponeButton, rejectButton }.Where(b => b != null)) alert.buttons.Add((close, null));
            alert.Show();
            return true;
        }
    }

    public class Alert
    {
        static readonly PerRun<List<Alert>> shownAlerts = new PerRun<List<Alert>>();
        /// <summary>The alerts on screen, newest last.</summary>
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

        /// <summary>The player presses the button of that label, which closes the alert.</summary>
        public void Press(string label) { shown.Remove(this); buttons.First(b => b.label == label).action?.Invoke(); }
    }
}
