using System;

namespace BRADEZO.Windows
{
    public partial class WebBrowserWindow : WindowBase
    {
        /// <summary>urlOrFile is an address or an absolute file path; both make an absolute Uri.</summary>
        public WebBrowserWindow(string title, string urlOrFile, int width, int height)
        {
            InitializeComponent();
            Title = title;
            Width = width;
            Height = height;
            browser.Navigate(new Uri(urlOrFile));
        }
    }
}
