using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for PlatformSyncPanel.xaml
    /// </summary>
    public sealed partial class PlatformSyncPanel : UserControl
    {        
        #region Fields

        /// <summary>
        /// Set while RefreshPlatforms fills the text boxes, so TextChanged doesn't push half-loaded
        /// values.
        /// </summary>
        private bool _isReplacing;
        private string _previousKey;

        #endregion Fields

        #region constructor

        public PlatformSyncPanel()
        {
            this.InitializeComponent();
        }

        #endregion constructor

        #region methods

        public void RefreshPlatforms() 
        {
            // With the claim only the left (WinForms) column shows; otherwise the right takes the
            // star width and the left collapses.
            if (VersionHelper.HasWindowsClaim())
            {
                RightColumn.Width = new GridLength(0);
            }
            else
            {
                RightColumn.Width = new GridLength(1, GridUnitType.Star);
                LeftColumn.Width = new GridLength(0);
            }
            _isReplacing = true;
            var winFormsConfig = WinFormsHandler.LoadPlatform(VersionHelper.PlatformType.WinForms, KeyTextBox.Text, ValueTextBox.Text);
            var wpfConfig = WpfHandler.LoadPlatform(VersionHelper.PlatformType.WPF, KeyTextBox.Text, ValueTextBox.Text);
            bool changes = false;
            // WinForms values win; WPF's apply only when WinForms returns an empty key.
            if (!String.IsNullOrEmpty(winFormsConfig.Item1))
            {
                KeyTextBox.Text = winFormsConfig.Item1;
                ValueTextBox.Text = winFormsConfig.Item2;
                changes = true;
            }
            else if (!String.IsNullOrEmpty(wpfConfig.Item1))
            {
                KeyTextBox.Text = wpfConfig.Item1;
                ValueTextBox.Text = wpfConfig.Item2;
                changes = true;
            }
            _isReplacing = false;

            // One push after the guard is cleared, and only when a panel supplied values.
            if (changes)
            {
                PushIdentity(true);
            }
        }

        private void PushIdentity(bool changed)
        {
            if (_isReplacing)
            {
                return;
            }

            WinFormsHandler.SetIdentity(KeyTextBox.Text, ValueTextBox.Text, changed);
            WpfHandler.SetIdentity(KeyTextBox.Text, ValueTextBox.Text, changed);
        }
        #endregion methods

        #region eventhandlers

        private void TSenderPathOrNXOpenPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            // True only when the key crosses between blank and non-blank, e.g. "" to "A".
            if ((String.IsNullOrWhiteSpace(_previousKey) && !String.IsNullOrWhiteSpace(KeyTextBox.Text))
                || (!String.IsNullOrWhiteSpace(_previousKey) && String.IsNullOrWhiteSpace(KeyTextBox.Text)))
            {
                PushIdentity(true);
            }
            else
            {
                PushIdentity(false);
            }
            // Kept for the next change's comparison.
            _previousKey = KeyTextBox.Text;
        }

        private void NamespaceEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            PushIdentity(false);
        }
        #endregion eventhandlers
    }
}
