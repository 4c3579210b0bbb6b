/*
 * Collects a serial in a dialog and checks it through NetworkCtas.TestTdpas. If the check passes,
 * it stores that object's compressdata in the registry, marks cloud as bought and not expired on
 * the shared settings, and closes. If it fails, it warns and stays open so the user can retry.
 */
using BRADEZO.Model;
using System.Windows;

namespace BRADEZO.Windows
{
    /// <summary>
    /// Interaction logic for EnterSerialCloud.xaml
    /// </summary>
    public partial class EnterSerialCloud : WindowBase
    {
        /// <summary>
        /// The caller's settings object; changes made on success are visible to the caller after
        /// the dialog closes.
        /// </summary>
        private MAMPSettings data;

        public EnterSerialCloud(MAMPSettings data) : base()
        {
            InitializeComponent();
            this.data = data;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            MAMPLib.Utility.NetworkCtas net = new MAMPLib.Utility.NetworkCtas();
            string part1 = tbPart1.Text;
            if (net.TestTdpas(part1))
            {
                // compressdata is read from the same instance only after TestTdpas returned true.
                string savingdata = net.compressdata;
                MAMPLib.Settings.Settings.SaveDataRegistry(savingdata);
                data.IsCloudBought = true;
                data.IsCloudExpired = false;
                MessageBox.Show("Thank you for registering MAMP Cloud.", "MAMP Cloud", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Close();
            }
            else
            {
                MessageBox.Show("Entered serial is not valid. Please use another serial and try again.", "MAMP Cloud", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
