// Stand-in for MahApps.Metro's MetroWindow (the package is not served here): a plain WPF Window,
// so the program's windows derive from the same base type and keep their behaviour.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
