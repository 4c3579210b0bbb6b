namespace BRADEZO.Windows
{
    public partial class About : WindowBase
    {
        public About()
        {
            InitializeComponent();
        }
    }
}
