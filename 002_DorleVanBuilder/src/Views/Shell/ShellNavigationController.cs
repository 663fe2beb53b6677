/*
 * Holds the shell's navigation state as bindable properties: the current page, a selected sub-tab
 * for each of seven page areas, and two collapse flags. Every setter ignores an equal value;
 * otherwise it stores the value and raises PropertyChanged with the property's name. One command
 * sets the current page from its parameter. Two commands flip the collapse flags through the same
 * setters.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Views.Settings;

namespace DorleVan.Builder.Views.Shell;

public sealed class ShellNavigationController : INotifyPropertyChanged
{
    private ShellPage _currentPage;
    private QuickStartSubTab _quickStartSubTab;
    private MaterialLibrarySubTab _materialLibrarySubTab;
    private LoadsSubTab _loadsSubTab;
    private WorkspacesSubTab _workspacesSubTab;
    private PropertyModifiersSubTab _propertyModifiersSubTab;
    private RevitMappingSubTab _revitMappingSubTab;
    private ElementMaterialsSubTab _elementMaterialsSubTab;
    private bool _isNavCollapsed;
    private bool _isContextPanelCollapsed;

    public ShellPage CurrentPage
    {
        get { return _currentPage; }
        // The equality check stops redundant notifications, so assigning the page already shown
        // raises nothing.
        set { if (_currentPage == value) return; _currentPage = value; OnPropertyChanged(); }
    }

    public QuickStartSubTab QuickStartSubTab
    {
        get { return _quickStartSubTab; }
        // Each area keeps its own sub-tab field, so leaving a page and coming back finds the same
        // sub-tab selected.
        set { if (_quickStartSubTab == value) return; _quickStartSubTab = value; OnPropertyChanged(); }
    }

    public MaterialLibrarySubTab MaterialLibrarySubTab
    {
        get { return _materialLibrarySubTab; }
        set { if (_materialLibrarySubTab == value) return; _materialLibrarySubTab = value; OnPropertyChanged(); }
    }

    public LoadsSubTab LoadsSubTab
    {
        get { return _loadsSubTab; }
        set { if (_loadsSubTab == value) return; _loadsSubTab = value; OnPropertyChanged(); }
    }

    public WorkspacesSubTab WorkspacesSubTab
    {
        get { return _workspacesSubTab; }
        set { if (_workspacesSubTab == value) return; _workspacesSubTab = value; OnPropertyChanged(); }
    }

    public PropertyModifiersSubTab PropertyModifiersSubTab
    {
        get { return _propertyModifiersSubTab; }
        set { if (_propertyModifiersSubTab == value) return; _propertyModifiersSubTab = value; OnPropertyChanged(); }
    }

    public RevitMappingSubTab RevitMappingSubTab
    {
        get { return _revitMappingSubTab; }
        set { if (_revitMappingSubTab == value) return; _revitMappingSubTab = value; OnPropertyChanged(); }
    }

    public ElementMaterialsSubTab ElementMaterialsSubTab
    {
        get { return _elementMaterialsSubTab; }
        set { if (_elementMaterialsSubTab == value) return; _elementMaterialsSubTab = value; OnPropertyChanged(); }
    }

    public bool IsNavCollapsed
    {
        get { return _isNavCollapsed; }
        set { if (_isNavCollapsed == value) return; _isNavCollapsed = value; OnPropertyChanged(); }
    }

    public bool IsContextPanelCollapsed
    {
        get { return _isContextPanelCollapsed; }
        set { if (_isContextPanelCollapsed == value) return; _isContextPanelCollapsed = value; OnPropertyChanged(); }
    }

    public RelayCommand<ShellPage> NavigateCommand { get; }
    public RelayCommand ToggleNavCommand { get; }
    public RelayCommand ToggleContextPanelCommand { get; }

    public ShellNavigationController()
    {
        NavigateCommand = new RelayCommand<ShellPage>(p => CurrentPage = p, null);
        // The toggle goes through the property rather than the field so that each flip notifies;
        // for example, false becomes true and IsNavCollapsed is raised.
        ToggleNavCommand = new RelayCommand(() => IsNavCollapsed = !IsNavCollapsed, null);
        ToggleContextPanelCommand = new RelayCommand(() => IsContextPanelCollapsed = !IsContextPanelCollapsed, null);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so setters pass no string. The
    /// null-conditional call skips raising when no handler is attached.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
