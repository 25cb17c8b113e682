/*
 * Relays messages for the user to whoever subscribes, through one shared instance. ShowToolTip and
 * ShowMessageBox raise their events and return; with no subscriber the message is dropped.
 * ShowQuestionMessageBox resets a shared answer to false, raises its event and returns whatever a
 * handler stored through SetQuestionResult during that raise, so a handler must answer before it
 * returns.
 */
using System;

namespace Maestro.CashRegister
{
    /// <summary>
    /// Hands messages for the user to whoever shows them (the tray in MainWindow). A question
    /// returns what a handler passed to SetQuestionResult, or false when nobody answers.
    /// </summary>
    public class NotificationMessageService
    {
        private static readonly NotificationMessageService instance = new NotificationMessageService();
        private readonly object questionLock = new object();
        private bool questionResult;

        public static NotificationMessageService Instance { get { return instance; } }

        public event System.EventHandler<NotificationMessageEventArgs> ShowToolTipEvent;
        public event System.EventHandler<NotificationMessageEventArgs> ShowMessageBoxEvent;
        public event System.EventHandler<NotificationMessageEventArgs> ShowQuestionMessageBoxEvent;

        public void ShowToolTip(NotificationMessageIcon icon, string title, string message)
        {
            ShowToolTipEvent?.Invoke(this, new NotificationMessageEventArgs(icon, title, message));
        }

        public void ShowMessageBox(NotificationMessageIcon icon, string title, string message)
        {
            ShowMessageBoxEvent?.Invoke(this, new NotificationMessageEventArgs(icon, title, message));
        }

        public bool ShowQuestionMessageBox(string title, string message)
        {
            // The lock keeps two questions from sharing questionResult at once; SetQuestionResult
            // takes no lock, so only an answer given before the handler returns counts.
            lock (questionLock)
            {
                // Reset first so a question nobody answers, or one with no subscriber, gets false
                // rather than the last question's answer.
                questionResult = false;
                ShowQuestionMessageBoxEvent?.Invoke(this, new NotificationMessageEventArgs(NotificationMessageIcon.Info, title, message));
                return questionResult;
            }
        }

        public void SetQuestionResult(bool result)
        {
            questionResult = result;
        }
    }

    public class NotificationMessageEventArgs : EventArgs
    {
        public NotificationMessageEventArgs(NotificationMessageIcon icon, string title, string message)
        {
            Icon = icon;
            Title = title;
            Message = message;
        }

        public NotificationMessageIcon Icon { get; private set; }
        public string Title { get; private set; }
        public string Message { get; private set; }
    }

    /// <summary>
    /// In the order of the tray's BalloonIcon, which MainWindow casts it to.
    /// </summary>
    public enum NotificationMessageIcon
    {
        None,
        Info,
        Warning,
        Error
    }
}
