using System.ComponentModel;
using System.Windows;

namespace TelraNex
{
    /// <summary>
    /// The main page; its script posts 'main-window-loaded' once it is ready. Closing it hides it
    /// to the tray unless the app is exiting.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Loaded += async (sender, e) => await WebViewHost.ShowPageAsync(webView, "main.html");
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!((App)Application.Current).IsExiting)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnClosing(e);
        }
    }
}
