using System;
using System.Windows.Controls;
using Microsoft.Win32;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for ActivationPanel.xaml
    /// </summary>
    public sealed partial class ActivationPanel : UserControl
    {
        #region Fields

        private VersionHelper.PlatformType _platform;

        #endregion Fields

        #region constructor

        public ActivationPanel()
        {
            this.InitializeComponent();
        }

        #endregion constructor

        #region methods

        /// <summary>
        /// Shows the key and value stored for the platform and returns them; with none stored the
        /// passed ones are shown and two empty strings come back, so the caller keeps its text.
        /// </summary>
        public Tuple<string, string> LoadPlatform(VersionHelper.PlatformType platform, string key, string value)
        {
            _platform = platform;
            PlatformLabel.Content = platform.ToString();
            using (RegistryKey registryKey = VersionHelper.OpenOrCreateSubKey(Registry.CurrentUser, false))
            {
                string storedKey = registryKey?.GetValue(_platform + "Key") as string;
                if (string.IsNullOrEmpty(storedKey))
                {
                    KeyTextBox.Text = key;
                    ValueTextBox.Text = value;
                    return new Tuple<string, string>(string.Empty, string.Empty);
                }
                KeyTextBox.Text = storedKey;
                ValueTextBox.Text = registryKey.GetValue(_platform + "Value") as string ?? string.Empty;
                return new Tuple<string, string>(KeyTextBox.Text, ValueTextBox.Text);
            }
        }

        /// <summary>
        /// Shows and stores the key and value; when changed is true the panel is enabled only while
        /// the key is not blank.
        /// </summary>
        public void SetIdentity(string key, string value, bool changed)
        {
            KeyTextBox.Text = key;
            ValueTextBox.Text = value;
            using (RegistryKey registryKey = VersionHelper.OpenOrCreateSubKey(Registry.CurrentUser, true))
            {
                registryKey?.SetValue(_platform + "Key", key);
                registryKey?.SetValue(_platform + "Value", value);
            }
            if (changed)
            {
                IsEnabled = !string.IsNullOrWhiteSpace(key);
            }
        }

        #endregion methods
    }
}
