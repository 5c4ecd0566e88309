/*
 * Bindable state for a report view: a list of attached files and a maximum wrap width, each
 * raising a change notification under its property name.
 */
using System.Collections.ObjectModel;
using System.IO;

public sealed class ReportViewModel : ObservableObject
{
    private double wrapMaxWidth;
    private ObservableCollection<FileInfo> fileInfos = new ObservableCollection<FileInfo>();

    public ReportViewModel()
    {
    }

    public ObservableCollection<FileInfo> Attachments
    {
        get
        {
            return this.fileInfos;
        }

        set
        {
            // Compares by reference, so assigning the same collection raises nothing. Edits inside
            // the collection are reported by the collection itself.
            if (this.fileInfos != value)
            {
                this.fileInfos = value;
                this.RaisePropertyChanged("Attachments");
            }
        }
    }

    public double WrapMaxWidth
    {
        get
        {
            return this.wrapMaxWidth;
        }

        set
        {
            if (this.wrapMaxWidth != value)
            {
                this.wrapMaxWidth = value;
                this.RaisePropertyChanged("WrapMaxWidth");
            }
        }
    }
}
