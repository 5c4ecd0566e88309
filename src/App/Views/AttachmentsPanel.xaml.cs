/*
 * Keeps the panel's attached files in a report view model that it sets as its binding source.
 * Files are added only when no attached file has the same full path, ignoring case. Callers get
 * copies of the list, and each resize passes the new width on to the model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for AttachmentsPanel.xaml
    /// </summary>
    public sealed partial class AttachmentsPanel : UserControl
    {
        #region Fields

        /// <summary>
        /// Created with the panel and used as its DataContext, so the view binds to this same
        /// attachment collection.
        /// </summary>
        private readonly ReportViewModel _report = new ReportViewModel();

        #endregion Fields

        #region constructor

        public AttachmentsPanel()
        {
            this.InitializeComponent();
            this.DataContext = _report;
        }

        #endregion constructor

        #region methods

        /// <summary>
        /// A file whose full path is already attached is refused, and nothing is added.
        /// </summary>
        public bool TryAddAttachment(FileInfo file)
        {
            // Paths that differ only in case count as duplicates, so C:\Logs\a.txt and
            // c:\logs\A.TXT give false the second time.
            if (_report.Attachments.Any(attached => attached.FullName.Equals(file.FullName, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            _report.Attachments.Add(file);
            return true;
        }

        public List<FileInfo> GetAttachments()
        {
            // Only the list is copied, so callers can change it without touching the bound
            // collection; the FileInfo objects inside are shared.
            return new List<FileInfo>(_report.Attachments);
        }

        public void Clear()
        {
            _report.Attachments.Clear();
        }

        #endregion methods

        #region eventhandlers

        private void AttachmentsPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _report.WrapMaxWidth = e.NewSize.Width;
        }

        #endregion eventhandlers
    }
}
