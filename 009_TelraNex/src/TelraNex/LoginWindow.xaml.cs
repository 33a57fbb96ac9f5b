using System.Windows;

namespace TelraNex
{
    /// <summary>
    /// The sign-in page; it is the UiBridge's current window while it is shown.
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
            UiBridge.Instance.setCurrentWindow(this);
            Loaded += async (sender, e) => await WebViewHost.ShowPageAsync(webView, "login.html");
        }
    }
}
