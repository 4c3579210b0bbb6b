using System.Reflection;
using BRADEZO.Utility;

namespace BRADEZO.Windows
{
    public partial class About : WindowBase
    {
        public About()
        {
            InitializeComponent();
            tbName.Text = ProgramName();
            tbVersion.Text = ProgramVersion();
        }

        /// <summary>The product name the assembly carries. The preferences' last tab shows it too.</summary>
        internal static string ProgramName()
        {
            return Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyProductAttribute>().Product;
        }

        internal static string ProgramVersion()
        {
            return "Version " + FileManager.GetMAMPFileVersion(Assembly.GetExecutingAssembly());
        }
    }
}
