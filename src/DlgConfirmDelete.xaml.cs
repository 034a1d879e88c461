/*
 * Closes this child window with DialogResult true from OK or false from Cancel; it holds no other
 * state or logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace NetPalp
{
    public partial class DlgConfirmDelete : ChildWindow
    {
        public DlgConfirmDelete()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
