/*
 * Loads strings, scans the Airports folder under the first argument or the current directory for
 * value lists, then runs the main window.
 */
namespace ChartManager;

/// <summary>程序入口：载入字符串表，扫描工作区的航站文件，再打开主窗口。</summary>
internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        Loc.Initialize(AppLanguage.Auto);
        var workspace = args.Length > 0 ? args[0] : Directory.GetCurrentDirectory();
        var airportsPath = Path.Combine(workspace, "Airports");
        ValueDomains.ScanWorkspace(airportsPath);
        Application.EnableVisualStyles();
        Application.Run(new MainForm(airportsPath));
    }
}
