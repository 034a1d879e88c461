/*
 * A child window with no logic beyond its two buttons: OK closes it with DialogResult true, and
 * Cancel closes it with false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace NetPalp
{
    public partial class DlgAbout : ChildWindow
    {
        public DlgAbout()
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
