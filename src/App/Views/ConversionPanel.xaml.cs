using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for ConversionPanel.xaml
    /// </summary>
    public sealed partial class ConversionPanel : UserControl
    {
        #region Fields

        private bool _isBusy;
        private int _totalFiles;
        private int _processedFiles;
        /// <summary>
        /// Token whose occurrences are uncommented and filled with the key.
        /// </summary>
        private string _searchToken = StringResolver.GetString(-646539226);

        #endregion Fields

        #region constructor

        public ConversionPanel()
        {
            this.InitializeComponent();
        }

        #endregion constructor

        #region properties

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                StatusLabel.Content = GetStatusText();
                ProgressPanel.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                ConvertButton.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        #endregion properties

        #region methods

        public string GetStatusText()
        {
            if (IsBusy)
            {
                return StringResolver.GetString(-646538284);
            }
            return StringResolver.GetString(-646538303);
        }

        /// <summary>
        /// Focus entering the panel goes straight to the path box.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            PathTextBox.Focus();
        }

        internal async Task ConvertTextAsync(string inputPath)
        {
            if (string.IsNullOrEmpty(inputPath))
            {
                return;
            }

            VersionHelper.PlatformType platform = VersionHelper.DetectKeyPlatform(inputPath);
            // An unknown platform stops the run before any file is found or touched.
            if (platform == VersionHelper.PlatformType.None)
            {
                await VersionHelper.ShowMessageAsync(
                    StringResolver.GetString(-646520301),
                    StringResolver.GetString(-646524560),
                    MessageDialogStyle.Affirmative,
                    null,
                    MessageDialogResult.Affirmative);
                return;
            }

            if (string.IsNullOrEmpty(VersionHelper.GetParentFolderInfoAsync(this).Result.Item1))
            {
                return;
            }

            string rootFolder = VersionHelper.ReadRegistryValue(StringResolver.GetString(-646523566), PluginHost.PluginFolderName);
            // Each pattern is searched recursively under the plugin folder; GetFiles throws if
            // rootFolder doesn't exist.
            string[] winFormsQuoteFiles = Directory.GetFiles(rootFolder, StringResolver.GetString(-646539009), SearchOption.AllDirectories);
            string[] winFormsSlashFiles = Directory.GetFiles(rootFolder, StringResolver.GetString(-646539026), SearchOption.AllDirectories);
            string[] wpfQuoteFiles = Directory.GetFiles(rootFolder, StringResolver.GetString(-646539131), SearchOption.AllDirectories);
            string[] wpfSlashFiles = Directory.GetFiles(rootFolder, StringResolver.GetString(-646539078), SearchOption.AllDirectories);
            string[] sharedSlashFiles = Directory.GetFiles(rootFolder, StringResolver.GetString(-646539181), SearchOption.AllDirectories);
            string[] sharedQuoteFiles = Directory.GetFiles(rootFolder, StringResolver.GetString(-646539200), SearchOption.AllDirectories);
            string[] extraSlashFiles = Directory.GetFiles(rootFolder, StringResolver.GetString(-646539151), SearchOption.AllDirectories);
            string[] extraQuoteFiles = Directory.GetFiles(rootFolder, StringResolver.GetString(-646539243), SearchOption.AllDirectories);

            string winFormsMarker = StringResolver.GetString(-646521490);
            string wpfMarker = StringResolver.GetString(-646521541);
            // Shared and extra files are kept only when their path holds the chosen platform's
            // marker.
            Func<string, bool> matchesPlatform = file =>
                (file.Contains(winFormsMarker) && platform == VersionHelper.PlatformType.WinForms)
                || (file.Contains(wpfMarker) && platform == VersionHelper.PlatformType.WPF);

            var quoteCommentedFiles = new List<string>();
            // Platform-specific lists are taken whole; anything not WinForms here is WPF, since
            // None returned above.
            quoteCommentedFiles.AddRange(platform == VersionHelper.PlatformType.WinForms ? winFormsQuoteFiles : wpfQuoteFiles);

            var slashCommentedFiles = new List<string>();
            slashCommentedFiles.AddRange(platform == VersionHelper.PlatformType.WinForms ? winFormsSlashFiles : wpfSlashFiles);

            slashCommentedFiles.AddRange(sharedSlashFiles.Where(matchesPlatform));
            quoteCommentedFiles.AddRange(sharedQuoteFiles.Where(matchesPlatform));
            slashCommentedFiles.AddRange(extraSlashFiles.Where(matchesPlatform));
            quoteCommentedFiles.AddRange(extraQuoteFiles.Where(matchesPlatform));

            // Counted before processing so ReportProgress can show a percentage; it runs once per
            // file, so the divisor is never zero when used.
            _totalFiles = slashCommentedFiles.Count + quoteCommentedFiles.Count;
            _processedFiles = 0;

            foreach (string file in quoteCommentedFiles)
            {
                ConvertFile(file, inputPath, true);
            }

            foreach (string file in slashCommentedFiles)
            {
                ConvertFile(file, inputPath, false);
            }

            StatusLabel.Content = StringResolver.GetString(-646539255);
            // Disabled after a run; re-enabling it resets status and progress.
            ConvertButton.IsEnabled = false;
        }

        private void ConvertFile(string path, string key, bool quoteComment)
        {
            ReportProgress(path);

            string content;
            // The stream stays open so the result can be written back, and is closed on both
            // exits.
            FileStream stream = OpenFile(path, out content);
            string result = content;
            int index = content.IndexOf(_searchToken);
            // Files without the token are left untouched.
            if (index < 0)
            {
                stream.Close();
                return;
            }

            while (index > 0)
            {
                if (quoteComment)
                {
                    // Quote style drops the nearest ' at or before the token on its line.
                    for (int i = index; i >= 0 && content[i] != '\n'; i--)
                    {
                        if (content[i] == '\'')
                        {
                            content = content.Remove(i, 1);
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = index; i > 0 && content[i] != '\n'; i--)
                    {
                        if (content[i] == '/')
                        {
                            // Slash style drops the found '/' and the character before it, i.e. a
                            // "//" pair.
                            content = content.Remove(i - 1, 2);
                            break;
                        }
                    }
                }

                result = content.Replace(_searchToken, StringResolver.GetString(-646538252) + key + StringResolver.GetString(-646538268));
                // Continues after the previous position in the text with comment marks already
                // removed.
                index = content.IndexOf(_searchToken, index + 1);
            }

            WriteText(result, stream);
            stream.Close();
        }

        private void ReportProgress(string path)
        {
            StatusLabel.Content = StringResolver.GetString(-646538259) + path;
            _processedFiles++;
            // Truncates, e.g. 1 of 3 files gives 33.
            int percent = (int)((double)_processedFiles / _totalFiles * 100);
            ConversionProgress.Value = percent;
            VersionHelper.InvokeWhenIdle(ConversionProgress);
        }

        private void WriteText(string text, FileStream stream)
        {
            // Encoding.UTF8.GetBytes writes no byte-order mark.
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            // Rewind and cut to the new length so shorter output leaves no old bytes at the end.
            stream.Seek(0, SeekOrigin.Begin);
            stream.SetLength(bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        private FileStream OpenFile(string path, out string content)
        {
            FileStream stream = File.Open(path, FileMode.Open, FileAccess.ReadWrite);
            // File length is cast to int, so the whole file is read into one buffer.
            int remaining = (int)stream.Length;
            byte[] buffer = new byte[remaining];
            int offset = 0;
            while (remaining > 0)
            {
                int read = stream.Read(buffer, offset, remaining);
                // Stops early at end of stream; unread buffer bytes stay zero.
                if (read == 0)
                {
                    break;
                }
                offset += read;
                remaining -= read;
            }
            content = Encoding.UTF8.GetString(buffer);
            return stream;
        }

        #endregion methods

        #region eventhandlers

        private async void ConvertButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await ConvertTextAsync(PathTextBox.Text);
            }
            catch (Exception ex)
            {
                await VersionHelper.ShowMessageAsync(ex.Message, StringResolver.GetString(-646524560), MessageDialogStyle.Affirmative, null, MessageDialogResult.Affirmative);
            }
        }

        private void PathTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ConvertButton.IsEnabled = VersionHelper.HandleKeyTextChanged(PathTextBox, e);
        }

        private void ConvertButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only enabling resets the label and progress; disabling leaves the finished status
            // shown.
            if ((bool)e.NewValue)
            {
                StatusLabel.Content = GetStatusText();
                ConversionProgress.Value = 0;
            }
        }

        #endregion eventhandlers
    }
}
