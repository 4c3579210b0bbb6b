/*
 * Yes/No dialog that records which button closed it in clickedYes and clickedNo. The parameterized
 * constructor fills the message texts and title. Callers read the flags after the window closes.
 */
using System.Windows;

namespace BRADEZO.Windows
{
    /// <summary>
    /// Interaction logic for MessageBoxGeneral.xaml
    /// </summary>
    public partial class MessageBoxGeneral : WindowBase
    {
        /// <summary>
        /// Both flags stay false if the window is closed without using either button.
        /// </summary>
        public bool clickedYes { get; set; }
        public bool clickedNo { get; set; }

        public string Message { get; set; }
        public string MessageAdditional { get; set; }

        public string Caption { get; set; }

        private bool informative = false;
        public MessageBoxGeneral() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent creates txtMessage and
        /// txtMessageAdditional before they are assigned.
        /// </summary>
        public MessageBoxGeneral(bool informative, string Message, string MessageAdditional, string Caption)
            : this()
        {
            this.informative = informative;
            this.Message = Message;
            this.MessageAdditional = MessageAdditional;
            this.Caption = Caption;
            this.txtMessage.Text = this.Message;
            this.txtMessageAdditional.Text = this.MessageAdditional;
            Title = this.Caption;
        }

        /// <summary>
        /// Flags are set before Close so they are readable as soon as the window has closed.
        /// </summary>
        private void yesbtn_Click(object sender, RoutedEventArgs e)
        {
            clickedYes = true;
            clickedNo = false;
            Close();
        }

        private void nobtn_Click(object sender, RoutedEventArgs e)
        {
            clickedYes = false;
            clickedNo = true;
            Close();
        }
    }
}
