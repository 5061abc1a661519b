// Stand-in for the Mobile Native Popups plugin (global MNPopup, MNRateUsPopup): Show prints the
// popup and keeps it open until the player presses one of its buttons through NativePopups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityStubs;

/// <summary>The open native popups, oldest first; the player answers the topmost (last shown).</summary>
public static class NativePopups
{
    public sealed class Popup
    {
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Labels { get; }
        internal readonly Action[] actions;

        internal Popup(string title, string message, IList<string> labels, IList<Action> actions)
        {
            Title = title;
            Message = message;
            Labels = labels.ToArray();
            this.actions = actions.ToArray();
        }
    }

    static readonly List<Popup> open = new List<Popup>();

    public static IReadOnlyList<Popup> Open => open;

    internal static void Show(string kind, Popup popup)
    {
        SdkLog.Print(kind, $"\"{popup.Title}\" \"{popup.Message}\" [{string.Join("] [", popup.Labels)}]");
        open.Add(popup);
    }

    /// <summary>Presses the button with that label on the topmost popup, closes it and runs its action.</summary>
    public static bool Press(string label)
    {
        if (open.Count == 0) return false;
        var top = open[open.Count - 1];
        int index = top.Labels.ToList().IndexOf(label);
        if (index < 0) return false;
        open.Remove(top);
        SdkLog.Print("MNPopup", $"pressed \"{label}\" on \"{top.Title}\"");
        top.actions[index]?.Invoke();
        return true;
    }
}

public class MNPopup
{
    public delegate void MNPopupAction();

    readonly string title, message;
    readonly List<string> labels = new List<string>();
    readonly List<Action> actions = new List<Action>();

    public MNPopup(string title, string message)
    {
        this.title = title;
        this.message = message;
    }

    public void AddAction(string label, MNPopupAction action)
    {
        labels.Add(label);
        actions.Add(action == null ? null : new Action(action));
    }

    public void Show() => NativePopups.Show("MNPopup", new NativePopups.Popup(title, message, labels, actions));
}

public class MNRateUsPopup
{
    readonly string title, message, rate, decline, remind;
    string appUrl;
    MNPopup.MNPopupAction onRate, onDecline, onRemind;

    public MNRateUsPopup(string title, string message, string rateUs, string decline, string remind)
    {
        this.title = title;
        this.message = message;
        rate = rateUs;
        this.decline = decline;
        this.remind = remind;
    }

    public void SetAndroidAppUrl(string url) => appUrl = url;
    public void AddRateUsListener(MNPopup.MNPopupAction callback) => onRate = callback;
    public void AddDeclineListener(MNPopup.MNPopupAction callback) => onDecline = callback;
    public void AddRemindListener(MNPopup.MNPopupAction callback) => onRemind = callback;
    /// <summary>Not kept: no label press is a dismissal (back button), and nothing else dismisses.</summary>
    public void AddDismissListener(MNPopup.MNPopupAction callback) { }

    public void Show()
    {
        var actions = new Action[]
        {
            () => { Application.OpenURL(appUrl); onRate?.Invoke(); },
            () => onDecline?.Invoke(),
            () => onRemind?.Invoke()
        };
        NativePopups.Show("MNRateUsPopup", new NativePopups.Popup(title, message, new[] { rate, decline, remind }, actions));
    }
}
