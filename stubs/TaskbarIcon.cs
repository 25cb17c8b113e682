// Stand-in for the tray icon library Hardcodet.NotifyIcon.Wpf (not served by NuGet): only the
// members MainWindow calls, working through WinForms' NotifyIcon. A right click opens the
// ContextMenu.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// In the order of WinForms' ToolTipIcon.
    /// </summary>
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    public class TaskbarIcon : FrameworkElement
    {
        // NotifyIcon.Text takes 63 characters at most.
        private const int MaxToolTipLength = 63;
        private const int BalloonTimeout = 5000;

        private readonly System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();

        public TaskbarIcon()
        {
            notifyIcon.MouseUp += (sender, e) =>
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right && ContextMenu != null)
                {
                    ContextMenu.Placement = PlacementMode.MousePoint;
                    ContextMenu.IsOpen = true;
                }
            };
        }

        public string ToolTipText
        {
            get { return notifyIcon.Text; }
            set { notifyIcon.Text = value.Length > MaxToolTipLength ? value.Substring(0, MaxToolTipLength) : value; }
        }

        public System.Drawing.Icon Icon
        {
            get { return notifyIcon.Icon; }
            set { notifyIcon.Icon = value; }
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            notifyIcon.ShowBalloonTip(BalloonTimeout, title, message, (System.Windows.Forms.ToolTipIcon)symbol);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty)
                notifyIcon.Visible = Visibility == Visibility.Visible;
        }
    }
}
