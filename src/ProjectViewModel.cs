/*
 * Holds the projects found under a root folder, along with the selected ones and a few display
 * settings, for data binding. Setting ProjectsRootPath raises its change event and then refills
 * Projects in place with one ProjectInfo per .sln or .project file found below that folder. The
 * collection and selection setters notify only when a different instance is assigned, while the
 * string and visibility setters notify on every set.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using App.Views;

public sealed class ProjectViewModel : ObservableObject
{
    /// <summary>
    /// Public backing field of Projects; writing to it directly raises no change notification.
    /// </summary>
    public ObservableCollection<ProjectInfo> ProjectList;
    private ProjectInfo selectedProject;
    private ObservableCollection<ProjectInfo> selectedProjects;
    private string projectsRootPath;
    private string dllsPathCurrentVersion;
    private System.Windows.Visibility developeVisibility;

    public ProjectViewModel()
    {
        this.Projects = new ObservableCollection<ProjectInfo>();
        this.SelectedProjects = new ObservableCollection<ProjectInfo>();
    }

    /// <summary>
    /// Chaining to this() gives SelectedProjects an empty collection. Projects then refers to the
    /// caller's collection itself, so later loads clear and fill that same instance.
    /// </summary>
    public ProjectViewModel(ObservableCollection<ProjectInfo> items) : this()
    {
        this.Projects = items;
    }

    public ObservableCollection<ProjectInfo> Projects
    {
        get { return ProjectList; }
        set
        {
            // Compares references, so assigning the same collection again raises nothing.
            if (this.ProjectList != value)
            {
                ProjectList = value;
                this.RaisePropertyChanged("Projects");
            }
        }
    }

    public ProjectInfo SelectedProject
    {
        get { return selectedProject; }
        set
        {
            if (this.selectedProject != value)
            {
                selectedProject = value;
                this.RaisePropertyChanged("SelectedProject");
            }
        }
    }

    public ObservableCollection<ProjectInfo> SelectedProjects
    {
        get { return selectedProjects; }
        set
        {
            if (this.selectedProjects != value)
            {
                selectedProjects = value;
                this.RaisePropertyChanged("SelectedProjects");
            }
        }
    }

    public string ProjectsRootPath 
    { 
      get { return this.projectsRootPath; }
      set 
      {
            this.projectsRootPath = value;
            RaisePropertyChanged("ProjectsRootPath");
            LoadProjects();
      }  
    }

    private void LoadProjects()
    {
        // Clears the existing collection rather than replacing it, so bound views get
        // collection-change events; Projects must not be null here.
        Projects.Clear();
        var dir = ProjectsRootPath;
        // A missing folder or a null path leaves the list empty.
        if (Directory.Exists(dir))
        {
            var workdir = dir;
            var filesExtensions = new List<string>();
            filesExtensions.Add(".sln");
            filesExtensions.Add(".project");

            var files = VersionHelper.FindFilesRecursive(workdir, filesExtensions);
            
            foreach (var fileName in files)
            {
                var item = new ProjectInfo(fileName);
                Projects.Add(item);
            }
        }
    }

    public string DllsPathCurrentVersion
    {
        get { return this.dllsPathCurrentVersion; }
        set
        {
            this.dllsPathCurrentVersion = value;
            RaisePropertyChanged("DllsPathCurrentVersion");
        }
    }

    public System.Windows.Visibility DevelopeVisibility
    {
        get { return this.developeVisibility; }
        set
        {
            this.developeVisibility = value;
            RaisePropertyChanged("DevelopeVisibility");
        }
    }
}
