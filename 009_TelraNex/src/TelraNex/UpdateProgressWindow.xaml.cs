/*
 * Shows an update's progress value and status text, and lets the user cancel, which notifies
 * subscribers and then closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TelraNex
{
    public partial class UpdateProgressWindow : Window
    {
        public event Action UpdateCancelled;

        public UpdateProgressWindow()
        {
            InitializeComponent();
        }

        public void UpdateProgress(double progress, string status)
        {
            ProgressBar.Value = progress;
            StatusTextBlock.Text = status;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Subscribers are notified while the window is still open; with no subscribers,
            // nothing is raised.
            UpdateCancelled?.Invoke();
            this.Close();
        }
    }
}
