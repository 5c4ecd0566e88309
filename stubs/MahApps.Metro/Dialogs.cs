// Stand-in for the MahApps.Metro message dialogs: the message is shown in a MessageBox with
// the buttons that the style asks for, and the answer comes back as a completed task.
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative,
        AffirmativeAndNegativeAndSingleAuxiliary
    }

    public enum MessageDialogResult
    {
        Affirmative,
        Negative,
        FirstAuxiliary
    }

    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; }

        public string NegativeButtonText { get; set; }

        public string FirstAuxiliaryButtonText { get; set; }

        public MessageDialogResult DefaultButtonFocus { get; set; }
    }

    public static class DialogManager
    {
        public static Task<MessageDialogResult> ShowMessageAsync(MetroWindow window, string title, string message, MessageDialogStyle style, MetroDialogSettings settings)
        {
            MessageBoxButton buttons = MessageBoxButton.OK;
            if (style == MessageDialogStyle.AffirmativeAndNegative)
            {
                buttons = MessageBoxButton.YesNo;
            }
            else if (style == MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary)
            {
                buttons = MessageBoxButton.YesNoCancel;
            }
            MessageBoxResult affirmative = buttons == MessageBoxButton.OK ? MessageBoxResult.OK : MessageBoxResult.Yes;
            MessageBoxResult focus = affirmative;
            if (settings != null && settings.DefaultButtonFocus == MessageDialogResult.Negative)
            {
                focus = MessageBoxResult.No;
            }
            else if (settings != null && settings.DefaultButtonFocus == MessageDialogResult.FirstAuxiliary)
            {
                focus = MessageBoxResult.Cancel;
            }
            // Unlike MahApps, which shows the dialog inside the window with the button texts from
            // the settings, this stub blocks on a modal MessageBox with the standard captions and
            // then returns a task that has already finished.
            MessageBoxResult answer = window == null
                ? MessageBox.Show(message, title, buttons, MessageBoxImage.None, focus)
                : MessageBox.Show(window, message, title, buttons, MessageBoxImage.None, focus);
            MessageDialogResult result = MessageDialogResult.FirstAuxiliary;
            if (answer == affirmative)
            {
                result = MessageDialogResult.Affirmative;
            }
            else if (answer == MessageBoxResult.No)
            {
                result = MessageDialogResult.Negative;
            }
            return Task.FromResult(result);
        }
    }
}
