/*
 * Checks IPv4 ranges typed into a dialog and sends them to the server as a "discover" command.
 * Discover splits the text into entries in five formats, turns each into a "start-end" string in
 * its ranges list, counts the hosts and rejects more than 2048. It reports errors for its Range
 * property through IDataErrorInfo. DlgDiscover binds to one Discover, focuses the text box once
 * per showing, and on Discover checks the text again and posts the ranges as JSON through
 * MainPage.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Expression.Interactivity.Core;
using Newtonsoft.Json;

namespace NetPalp
{
    public class Discover : System.ComponentModel.INotifyPropertyChanged,
                        System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Refilled by every IsValidRange call, and serialized straight after a successful one.
        /// After a format failure it holds only the entries that came before the bad one.
        /// </summary>
        public List<string> ranges = new List<string>();

        private string dataError = string.Empty;
        private Dictionary<string, string> dataErrors = new Dictionary<string, string>();

        private string sRawRange;
        private string sRangeError;
        /// <summary>
        /// The raw text is stored and the change is announced even when invalid, so the box keeps
        /// what the user typed while the error shows.
        /// </summary>
        public string Range
        {
            set
            {
                if (!IsValidRange(value))
                {
                    dataErrors["Range"] = sRangeError;
                }
                else
                {
                    if (dataErrors.ContainsKey("Range"))
                        dataErrors.Remove("Range");
                }
                sRawRange = value;
                NotifyPropertyChanged("Range");
            }

            get { return sRawRange; }

        }

        /// <summary>
        /// Returns false with sRangeError set on the first malformed entry, or when the host total
        /// passes 2048. Any whitespace separates entries, so lines and spaces both work. Empty text
        /// splits into one empty entry, which matches no pattern and fails as a format error.
        /// </summary>
        public bool IsValidRange(string sRanges)
        {
            ranges.Clear();
            int iTotalNum = 0;
            string[] sArr = System.Text.RegularExpressions.Regex.Split(sRanges.Trim(), @"\s+");
            for (int i = 0; i < sArr.Length; i++)
            {
                string currentIP = sArr[i];
                currentIP.Trim();

                if (System.Text.RegularExpressions.Regex.IsMatch(currentIP, @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)-((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$"))
                {
                    string[] sSub_arr = currentIP.Split('-');
                    byte[] vFirstBytes = System.Net.IPAddress.Parse(sSub_arr[0]).GetAddressBytes();

                    uint vStart = ((uint)vFirstBytes[0] << 24) + ((uint)vFirstBytes[1] << 16) +
                          ((uint)vFirstBytes[2] << 8) + vFirstBytes[3];

                    byte[] vLastBytes = System.Net.IPAddress.Parse(sSub_arr[1]).GetAddressBytes();

                    uint vEnd = ((uint)vLastBytes[0] << 24) + ((uint)vLastBytes[1] << 16) +
                          ((uint)vLastBytes[2] << 8) + vLastBytes[3];
                    iTotalNum = iTotalNum + (int)(vEnd - vStart) + 1;
                    ranges.Add(currentIP);
                }
                else if (System.Text.RegularExpressions.Regex.IsMatch(currentIP, @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}\*$"))
                {
                    iTotalNum = iTotalNum + 254;
                    string sStart, sEnd;
                    sStart = currentIP.Replace('*', '1');
                    sEnd = currentIP.Replace("*", "254");
                    ranges.Add(sStart + "-" + sEnd);
                }
                else if (System.Text.RegularExpressions.Regex.IsMatch(currentIP, @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){2}\*$"))
                {
                    // A two-octet wildcard becomes x.y.0.1-x.y.255.254 and counts 65534 hosts,
                    // which on its own is above the 2048 cap checked below.
                    iTotalNum = iTotalNum + 65534;
                    string sStart, sEnd;
                    sStart = currentIP.Replace("*", "0.1");
                    sEnd = currentIP.Replace("*", "255.254");
                    ranges.Add(sStart + "-" + sEnd);
                }
                else if (System.Text.RegularExpressions.Regex.IsMatch(currentIP, @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)/([0-9]|1[0-9]|2[0-9]|3[0-2])$"))
                {
                    string[] sSub_arr = currentIP.Split('/');
                    // CIDR counts 2^(32-prefix) less the network and broadcast addresses, so /24
                    // adds 256 - 2 = 254.
                    iTotalNum = iTotalNum + (int)Math.Pow(2, 32 - int.Parse(sSub_arr[1])) - 2;

                    byte[] vBytes = System.Net.IPAddress.Parse(sSub_arr[0]).GetAddressBytes();

                    uint vHost_num = ((uint)vBytes[0] << 24) + ((uint)vBytes[1] << 16) +
                          ((uint)vBytes[2] << 8) + vBytes[3];

                    uint vMask = uint.MaxValue << 32 - int.Parse(sSub_arr[1]);

                    uint vstart = (vHost_num & vMask) + 1;
                    byte[] baFirst = new System.Net.IPAddress(vstart).GetAddressBytes();

                    byte[] baStart = new byte[4];
                    baStart[0] = baFirst[3];
                    baStart[1] = baFirst[2];
                    baStart[2] = baFirst[1];
                    baStart[3] = baFirst[0];
                    string sStart = new System.Net.IPAddress(baStart).ToString();


                    uint vendip = (vHost_num & vMask) + ((vMask ^ uint.MaxValue) - 1);

                    byte[] baLast = new System.Net.IPAddress(vendip).GetAddressBytes();
                    byte[] baEnd = new byte[4];
                    baEnd[0] = baLast[3];
                    baEnd[1] = baLast[2];
                    baEnd[2] = baLast[1];
                    baEnd[3] = baLast[0];
                    string sEnd = new System.Net.IPAddress(baEnd).ToString();

                    ranges.Add(sStart + "-" + sEnd);
                }
                else if (System.Text.RegularExpressions.Regex.IsMatch(currentIP, @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$"))
                {
                    iTotalNum++;
                    ranges.Add(currentIP + "-" + currentIP);
                }
                else
                {
                    sRangeError = "The format of IP ranges is not correct";
                    return false;
                }
            }
            if (iTotalNum > 2048)
            {
                sRangeError = "Too many IP addresses to be discovered";
                return false;
            }
            return true;
        }
        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region IDataErrorInfo Members

        string System.ComponentModel.IDataErrorInfo.Error
        {
            get { return this.dataError; }
        }

        string System.ComponentModel.IDataErrorInfo.this[string columnName]
        {
            get
            {
                if (dataErrors.ContainsKey(columnName))
                    return dataErrors[columnName];
                return null;
            }
        }
        #endregion
    }
    [TemplateVisualState(Name = "Discovering", GroupName = "States")]
    public partial class DlgDiscover : ChildWindow
    {
        /// <summary>
        /// True until the first GotFocus of a showing. Closed sets it back, so a reopened dialog
        /// focuses the box again and re-enables Discover.
        /// </summary>
        bool firstTime = true;
        MainPage mainPage = null;
        Discover discover = new Discover();

        string sExample = "Example:" + Environment.NewLine +
            "192.168.1.1-192.168.1.254" + Environment.NewLine +
            "192.168.2.*" + Environment.NewLine +
            "192.168.3.1/24" + Environment.NewLine +
            "192.168.4.8" + Environment.NewLine +
            "(One line contains one range)";
        public DlgDiscover(MainPage mainPage)
        {
            this.mainPage = mainPage;
            InitializeComponent();

            txExample.Text = sExample;
            this.pbDiscover.Maximum = 100;
            this.pbDiscover.Value = 0;
            this.DataContext = discover;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Any exception from Focus is swallowed, and finally still enables the Discover button and
        /// clears the flag.
        /// </summary>
        private void DlgDiscover_GotFocus(object sender, RoutedEventArgs e)
        {
            if (firstTime)
            {
                try
                {
                    this.txbRange.Focus();
                }
                catch
                {
                }
                finally
                {
                    this.btnDiscover.IsEnabled = true;
                    firstTime = false;
                }
            }
        }

        private void ChildWindow_Closed(object sender, EventArgs e)
        {
            
            // Puts the layout back to Normal so the dialog does not reopen in the Discovering
            // state.
            ExtendedVisualStateManager.GoToElementState(this.LayoutRoot, "Normal", true);
            firstTime = true;
        }

       

        private void btnDiscover_Click(object sender, RoutedEventArgs e)
        {
            // The text is checked again here because this call is what refills discover.ranges
            // before it is serialized; invalid input does nothing.
            if (discover.IsValidRange(txbRange.Text))
            {
                btnDiscover.IsEnabled = false;
                ExtendedVisualStateManager.GoToElementState(this.LayoutRoot, "Discovering", true);
                Command command = new Command("discover");
                command.content = JsonConvert.SerializeObject(discover.ranges);
                mainPage.SendCommandToServer(command);
            }
        }

        /// <summary>
        /// Shows the example only while the box is empty, and dims the box to half opacity during
        /// that time.
        /// </summary>
        private void txbRange_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txbRange.Text != string.Empty)
            {
                this.txExample.Visibility = Visibility.Collapsed;
                this.txbRange.Opacity = 1;
            }
            else
            {
                this.txExample.Visibility = Visibility.Visible;
                this.txbRange.Opacity = .5;
            }
        }
    }
}
