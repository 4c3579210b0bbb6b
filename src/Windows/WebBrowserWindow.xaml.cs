namespace BRADEZO.Windows
{
    public partial class WebBrowserWindow : WindowBase
    {
        public WebBrowserWindow(string title, string urlOrFile, int width, int height)
        {
            InitializeComponent();
        }
    }
}
