/*
 * Dialog that either asks Yes/No or, in informative mode, shows only a confirm panel. Choosing Yes
 * logs the log-file path and opens that file through OpenNotepad. Either button records the choice
 * in clickedYes and clickedNo and closes, and callers read those flags afterwards.
 */
using System;
using System.Windows;
using System.IO;
using BRADEZO.Utility;

namespace BRADEZO.Windows
{
    /// <summary>
    /// Interaction logic for MessageBoxIconOkCancel.xaml
    /// </summary>
    public partial class MessageBoxIconOkCancel : WindowBase
    {
        public bool clickedYes { get; set; }
        public bool clickedNo { get; set; }

        public string Message { get; set; }
        public string MessageAdditional { get; set; }

        public string Caption { get; set; }

        /// <summary>
        /// Decides which button panel is shown once content has rendered.
        /// </summary>
        private bool informative = false;
        public MessageBoxIconOkCancel() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the text controls exist before their text is
        /// set.
        /// </summary>
        public MessageBoxIconOkCancel(bool informative, string Message, string MessageAdditional, string Caption)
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
        /// In informative mode the question panel is hidden (it keeps its layout space) and the
        /// confirm-only panel is shown; otherwise the XAML defaults stay.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (informative)
            {
                stckQuestions.Visibility = Visibility.Hidden;
                stckOnlyConfirm.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The log path is written to the log first, then the file is opened, then the flags are
        /// set and the window closes.
        /// </summary>
        private void yesbtn_Click(object sender, RoutedEventArgs e)
        {
            string pathlog = dv.LogFile;
            dv.Add2Log("I", "Path to log file: " + pathlog);
            OpenNotepad(pathlog);
            clickedYes = true;
            clickedNo = false;
            Close();
        }

        /// <summary>
        /// Records a No answer; nothing is opened.
        /// </summary>
        private void nobtn_Click(object sender, RoutedEventArgs e)
        {
            clickedYes = false;
            clickedNo = true;
            Close();
        }
    }
}
