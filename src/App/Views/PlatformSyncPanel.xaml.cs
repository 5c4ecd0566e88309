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
        private string _old;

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
            var kvpNXOpenConfig = WinFormsHandler.LoadPlatform(VersionHelper.PlatformType.WinForms, KeyTextBox.Text, ValueTextBox.Text);
            var kvpWINConfig = WpfHandler.LoadPlatform(VersionHelper.PlatformType.WPF, KeyTextBox.Text, ValueTextBox.Text);
            bool changes = false;
            // WinForms values win; WPF's apply only when WinForms returns an empty key.
            if (!String.IsNullOrEmpty(kvpNXOpenConfig.Item1))
            {
                KeyTextBox.Text = kvpNXOpenConfig.Item1;
                ValueTextBox.Text = kvpNXOpenConfig.Item2;
                changes = true;
            }
            else if (!String.IsNullOrEmpty(kvpWINConfig.Item1))
            {
                KeyTextBox.Text = kvpWINConfig.Item1;
                ValueTextBox.Text = kvpWINConfig.Item2;
                changes = true;
            }
            _isReplacing = false;

            // One push after the guard is cleared, and only when a panel supplied values.
            if (changes)
            {
                Validator(true);
            }
        }

        private void Validator(bool value)
        {
            if (_isReplacing)
            {
                return;
            }

            WinFormsHandler.SetIdentity(KeyTextBox.Text, ValueTextBox.Text, value);
            WpfHandler.SetIdentity(KeyTextBox.Text, ValueTextBox.Text, value);
        }
        #endregion methods

        #region eventhandlers

        private void TSenderPathOrNXOpenPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            // True only when the key crosses between blank and non-blank, e.g. "" to "A".
            if ((String.IsNullOrWhiteSpace(_old) && !String.IsNullOrWhiteSpace(KeyTextBox.Text))
                || (!String.IsNullOrWhiteSpace(_old) && String.IsNullOrWhiteSpace(KeyTextBox.Text)))
            {
                Validator(true);
            }
            else
            {
                Validator(false);
            }
            // Kept for the next change's comparison.
            _old = KeyTextBox.Text;
        }

        private void NamespaceEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            Validator(false);
        }
        #endregion eventhandlers
    }
}
