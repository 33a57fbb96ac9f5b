using Microsoft.Web.WebView2.Core;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using System.Windows.Threading;
using TelraNex;
using Forms = System.Windows.Forms;

/// <summary>
/// Manages the notification area (system tray) icon and its context menu.
/// </summary>
public class NotificationManager
{
    /// <summary>
    /// Tray icon states — mirrors the VPN connection state so the user can tell
    /// connected/connecting/disconnecting/disconnected apart at a glance from the taskbar.
    /// </summary>
    public enum TrayConnectionState
    {
        Disconnected,
        Connecting,
        Disconnecting,
        Reconnecting,
        Connected
    }

    private Forms.NotifyIcon notifyIcon;
    private MainWindow mainWindow;
    private App app = (App)System.Windows.Application.Current;
    private Forms.ContextMenuStrip contextMenu;
    private Icon disconnectedIcon;   // default tray icon (notify icon)
    private Icon connectingIcon;
    private Icon connectedIcon;
    private ImageSource amberTaskbarOverlay;
    private ImageSource greenTaskbarOverlay;
    private TrayConnectionState currentTrayState = TrayConnectionState.Disconnected;

    public NotificationManager()
    {
    }

    public void SetMainWindow(MainWindow mainWindow)
    {
        this.mainWindow = mainWindow;
    }

    public void InitializeTrayIcon()
    {
        if (notifyIcon != null) return;

        // Notification-area icon for each connection state.
        disconnectedIcon = LoadTrayIcon("telranex-icon.ico");
        connectingIcon = LoadTrayIcon("icon-connecting.ico");
        connectedIcon = LoadTrayIcon("icon-connected.ico");

        // Taskbar overlay: status dot shown on the taskbar button.
        amberTaskbarOverlay = LoadTaskbarOverlay("status-dot-amber.png");
        greenTaskbarOverlay = LoadTaskbarOverlay("status-dot-green.png");

        // Install TaskbarItemInfo on the MainWindow if it's not there already
        var window = GetMainWindow();
        if (window != null && window.TaskbarItemInfo == null)
        {
            window.TaskbarItemInfo = new TaskbarItemInfo();
        }

        // Create a new notification area icon
        notifyIcon = new Forms.NotifyIcon
        {
            Icon = disconnectedIcon,
            Visible = true,
            Text = "TelraNex - Disconnected"
        };

        // Create the context menu
        contextMenu = new Forms.ContextMenuStrip();

        Forms.ToolStripLabel title = new Forms.ToolStripLabel("TelraNex")
        {
            Font = new Font("Arial", 9, System.Drawing.FontStyle.Bold) 
        };
        contextMenu.Items.Add(title);
        contextMenu.Items.Add(new Forms.ToolStripSeparator());
        contextMenu.Items.Add("Quick Connect", null, (sender, e) => { QuickConnect(); });
        contextMenu.Items.Add(new Forms.ToolStripMenuItem("Disconnect", null, (sender, e) => { DisconnectVpn(); }) { Enabled = false });
        contextMenu.Items.Add(new Forms.ToolStripSeparator());
        contextMenu.Items.Add("Open", null, OnOpenClicked);
        contextMenu.Items.Add("Exit", null, OnExitClicked);

        // Assign the context menu to the notification area icon
        notifyIcon.ContextMenuStrip = contextMenu;

        // Handle mouse click events
        notifyIcon.MouseClick += NotifyIcon_MouseClick;

        // Apply the current state (set before the tray icon existed) to both the
        // tray icon and the taskbar button.
        SetConnectionState(currentTrayState);
    }

    private MainWindow GetMainWindow()
    {
        return this.mainWindow ?? app.mainWindow;
    }

    /// <summary>
    /// Loads an embedded connection-state .ico used for the notification-area (tray) icon.
    /// Cloned so the Icon stays valid after the source stream is disposed.
    /// </summary>
    private Icon LoadTrayIcon(string fileName)
    {
        string resourceName = "TelraNex.Resources." + fileName;
        Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
        if (stream == null)
            throw new FileNotFoundException("Embedded tray icon not found: " + resourceName);
        using (stream)
        using (Icon icon = new Icon(stream))
        {
            return (Icon)icon.Clone();
        }
    }

    /// <summary>
    /// Loads an embedded status-dot overlay into a frozen BitmapImage.
    /// </summary>
    private ImageSource LoadTaskbarOverlay(string fileName)
    {
        string resourceName = "TelraNex.Resources." + fileName;
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
        {
            if (stream == null)
                throw new FileNotFoundException("Embedded taskbar overlay not found: " + resourceName);

            BitmapImage img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.StreamSource = stream;
            img.EndInit();
            img.Freeze();
            return img;
        }
    }

    private void SetTaskbarOverlay(ImageSource overlay)
    {
        var window = GetMainWindow();
        if (window == null) return;

        if (window.TaskbarItemInfo == null)
        {
            window.TaskbarItemInfo = new TaskbarItemInfo();
        }

        window.TaskbarItemInfo.Overlay = overlay;
    }

    /// <summary>
    /// Updates both the tray icon (icon + tooltip) and the taskbar button overlay
    /// together, so they always show the same connection state. Safe to call from
    /// any thread — dispatches to the UI thread if needed.
    /// </summary>
    public void SetConnectionState(TrayConnectionState state)
    {
        if (!app.Dispatcher.CheckAccess())
        {
            app.Dispatcher.BeginInvoke(new Action(() => SetConnectionState(state)));
            return;
        }

        currentTrayState = state;
        if (notifyIcon == null)
            return;

        switch (state)
        {
            case TrayConnectionState.Connected:
                notifyIcon.Icon = connectedIcon;
                notifyIcon.Text = "TelraNex - Connected";
                SetTaskbarOverlay(greenTaskbarOverlay);
                break;
            case TrayConnectionState.Connecting:
                notifyIcon.Icon = connectingIcon;
                notifyIcon.Text = "TelraNex - Connecting...";
                SetTaskbarOverlay(amberTaskbarOverlay);
                break;
            case TrayConnectionState.Disconnecting:
                // No dedicated disconnecting icon — reuse connecting
                notifyIcon.Icon = connectingIcon;
                notifyIcon.Text = "TelraNex - Disconnecting...";
                SetTaskbarOverlay(amberTaskbarOverlay);
                break;
            case TrayConnectionState.Reconnecting:
                notifyIcon.Icon = connectingIcon;
                notifyIcon.Text = "TelraNex - Reconnecting...";
                SetTaskbarOverlay(amberTaskbarOverlay);
                break;
            default:
                notifyIcon.Icon = disconnectedIcon;
                notifyIcon.Text = "TelraNex - Disconnected";
                // A null overlay clears the button overlay, leaving the native taskbar
                // icon showing as itself while disconnected.
                SetTaskbarOverlay(null);
                break;
        }
    }

    public void ShowNotification(string title, string message, int duration = 2000)
    {
        // Suppress the notification if the main window is currently in the foreground.
        bool isWindowActive = false;
        app.Dispatcher.Invoke(() =>
        {
            if (app.MainWindow != null)
            {
                isWindowActive = app.MainWindow.IsActive;
            }
        });
        if (isWindowActive) return;

        if (notifyIcon == null) return;

        string doSysNotifications = ((App)System.Windows.Application.Current).ConfigManager.GetValue("AppSettings", "SystemNotifications");
        if (doSysNotifications == "0" || doSysNotifications == null) return;

        notifyIcon.BalloonTipTitle = title;
        notifyIcon.BalloonTipText = message;
        notifyIcon.ShowBalloonTip(duration);
    }

    public void Dispose()
    {
        if (notifyIcon != null)
        {
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
            notifyIcon = null;
        }

        contextMenu?.Dispose();
        contextMenu = null;

        disconnectedIcon?.Dispose();
        connectingIcon?.Dispose();
        connectedIcon?.Dispose();

        disconnectedIcon = null;
        connectingIcon = null;
        connectedIcon = null;

        SetTaskbarOverlay(null);
        amberTaskbarOverlay = null;
        greenTaskbarOverlay = null;
    }

    private void OnOpenClicked(object sender, EventArgs e)
    {
        // Open the main window without reloading
        if ((app.mainWindow.WindowState == WindowState.Minimized))
            app.mainWindow.WindowState = WindowState.Normal;
        app.mainWindow.Show();
        app.mainWindow.Activate();
    }

    private async void OnExitClicked(object sender, EventArgs e)
    {
        if (app.vpnManager.vpnConnected)
        {
            System.Windows.MessageBox.Show("Please disconnect the VPN before exiting the application.",
                "Disconnect VPN Required", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return;
        }

        await app.ExitApplicationAsync();
    }

    private void NotifyIcon_MouseClick(object sender, Forms.MouseEventArgs e)
    {
        if (e.Button == Forms.MouseButtons.Left)
        {
            // Restore a minimized window and bring it to the front
            if ((app.mainWindow.WindowState == WindowState.Minimized))
                app.mainWindow.WindowState = WindowState.Normal;
            app.mainWindow.Show();
            app.mainWindow.Activate();
        }
    }

    public void DisableMenuItem(string itemText)
    {
        if (contextMenu == null) return;

        if (contextMenu.InvokeRequired)
        {
            contextMenu.Invoke(new Action(() => DisableMenuItem(itemText)));
            return;
        }

        foreach (Forms.ToolStripItem item in contextMenu.Items)
        {
            if (item.Text == itemText)
            {
                item.Enabled = false;
                break;
            }
        }
    }

    public void EnableMenuItem(string itemText)
    {
        if (contextMenu == null) return;

        if (contextMenu.InvokeRequired)
        {
            contextMenu.Invoke(new Action(() => EnableMenuItem(itemText)));
            return;
        }

        foreach (Forms.ToolStripItem item in contextMenu.Items)
        {
            if (item.Text == itemText)
            {
                item.Enabled = true;
                break;
            }
        }
    }

    public void DisconnectVpn()
    {
        // Execute the method to disconnect the VPN
        app.vpnManager.forceDisconnectVPN();
    }

    public void QuickConnect()
    {
        if (!app.vpnManager.AtomSDKLoaded) return;

        // Execute the method to quickconnect
        UiBridge.Instance.ExecuteJavaScript("$vpn.quickConnect();");
        // Show the main window in the foreground
        app.mainWindow.Show();
    }
}
