using System.Windows;
using BRADEZO.Utility;

namespace BRADEZO
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The debug log is written when the command line or the program's folder asks for it.
            SimpleLogger.IsEnabled = Settings.DoesCommandLineContains(Constants.commandLineDebug) ||
                                     FileManager.FileExistsInMampFolder(Constants.fileUseDirectLog);
            base.OnStartup(e);
        }
    }
}
