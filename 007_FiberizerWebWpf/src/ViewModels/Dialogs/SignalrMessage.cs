using System;

namespace FiberizerWeb.ViewModels.Dialogs
{
    // A line of an instrument dialog's log: what a hub reported, when, and whether it was an error or a stop.
    public class SignalrMessage
    {
        private SignalrMessage(string text, bool isError, bool isBreak)
        {
            Text = text;
            IsError = isError;
            IsBreak = isBreak;
            Time = DateTime.UtcNow;
        }

        public string Text { get; }

        public bool IsError { get; }

        public bool IsBreak { get; }

        public DateTime Time { get; private set; }

        public static SignalrMessage OkMessage(string text) => new SignalrMessage(text, false, false);

        public static SignalrMessage ErrorMessage(string text) => new SignalrMessage(text, true, false);

        public static SignalrMessage BreakMessage(string text) => new SignalrMessage(text, false, true);

        // Shown in the user's time zone (called on the UI thread, before the message is listed).
        public void MakeSureTimeIsInUserLocale()
        {
            if (Time.Kind == DateTimeKind.Utc)
                Time = Time.ToLocalTime();
        }
    }
}
