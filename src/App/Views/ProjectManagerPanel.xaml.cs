using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for ProjectManagerPanel.xaml
    /// </summary>
    public sealed partial class ProjectManagerPanel : UserControl
    {
        #region constructor

        public ProjectManagerPanel()
        {
            this.InitializeComponent();
            this.DataContext = new ProjectViewModel();
        }

        #endregion constructor

        #region methods

        /// <summary>
        /// Every match of value in text, compared without case, is rewritten in lower case.
        /// </summary>
        internal static string RewriteLowercaseMatch(string text, string value)
        {
            return Regex.Replace(text, Regex.Escape(value), match => match.Value.ToLowerInvariant(), RegexOptions.IgnoreCase);
        }

        #endregion methods
    }
}
