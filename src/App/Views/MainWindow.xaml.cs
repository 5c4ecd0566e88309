using System;
using System.Windows;
using MahApps.Metro.Controls;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : MetroWindow
    {
        #region constructor

        public MainWindow()
        {
            this.InitializeComponent();
        }

        #endregion constructor

        #region eventhandlers

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SupportPanel.LoadAsync();
            PlatformSyncPanel.RefreshPlatforms();
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Saves the contact details and the draft one last time.
            SupportPanel.StopRefreshTimer();
        }

        #endregion eventhandlers
    }
}
