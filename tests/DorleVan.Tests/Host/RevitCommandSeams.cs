// The ribbon's commands open WPF windows, which do not run here: the buttons the add-in's start
// adds name these empty shells.
namespace DorleVan
{
    public class MainWindowCommand { }
    public class SettingsCommand { }
    public class SettingsWindowCommand { }
    public class AboutCommand { }
    public class CsiToolsCommand { }
    public class LinkEtabsCommand { }
    public class SyncCommand { }
    public class CompareCommand { }
    public class SyncModelCommand { }
    public class CompareModelCommand { }
    public class CreateViewsCommand { }
    public class FramingPlansCommand { }
    public class LoadingPlansCommand { }
    public class ColumnsAxesCommand { }
    public class ColumnDetailsCommand { }
    public class ViewsSheetsCommand { }
    public class BuilderImportCommand { }
    public class DrawFromBuilderCommand { }
    public class TemplateCuratorCommand { }
}
