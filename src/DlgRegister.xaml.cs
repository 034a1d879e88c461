/*
 * Registration dialog: OK packs the email and serial text boxes into a "register" command and
 * sends it through the main page. The dialog stays open after sending; RegisterOK and RegisterFail
 * later show a success or failure image, which is hidden again whenever the window loads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;

namespace NetPalp
{
    public partial class DlgRegister : ChildWindow
    {
        private MainPage mainPage = null;

        public DlgRegister(MainPage mainPage)
        {
            this.mainPage = mainPage;
            InitializeComponent();
        }

        public void RegisterOK()
        {
            imgResult.Source = new BitmapImage(new Uri("Images/RegOK.png", UriKind.RelativeOrAbsolute));
            imgResult.Visibility = Visibility.Visible;
        }

        public void RegisterFail()
        {
            imgResult.Source = new BitmapImage(new Uri("Images/RegFail.png", UriKind.RelativeOrAbsolute));
            imgResult.Visibility = Visibility.Visible;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {

            List<string> sTemps = new List<string>();
            sTemps.Add(txbEmail.Text);
            sTemps.Add(txbSerial.Text);
            Command command = new Command("register");
            command.content = JsonConvert.SerializeObject(sTemps);
            mainPage.SendCommandToServer(command);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the ChildWindow; OK never sets it, so sending does not
            // close the dialog.
            this.DialogResult = false;
        }

        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
            imgResult.Visibility = Visibility.Collapsed;
        }
    }
}
