/*
 * Lets the user edit a node's properties as rows in a grid, built by reflection from the node's
 * namesProperty list. Each address in "ips" gets its own row labelled IP 1, IP 2 and so on, and
 * port rows are shown only while at least one IP row exists. A dictionary maps every row back to
 * the node property it came from, so OK can write the values back and send a modifyNode command
 * with the old name and the node's JSON. The show-name checkbox changes the node immediately, and
 * Cancel restores its original state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;
using System.Windows.Media;
using Newtonsoft.Json;

namespace NetPalp
{
    public partial class DlgNodeProperty : ChildWindow
    {
        public Node node;
        /// <summary>
        /// Show-name state when the dialog opened; restored by Cancel because the checkbox acts on
        /// the node at once.
        /// </summary>
        bool showNameOld;
        #region PropDisplay
        /// <summary>
        /// Keeps the list and the dictionary in step; OK, selection and row editing all look each
        /// row up in the dictionary.
        /// </summary>
        void AddDisplayPropToList(DisplayProp propDisplay, string nameProp)
        {
            dicDisplayPropToPropName[propDisplay] = nameProp;
            propsDisplay.Add(propDisplay);
        }
        public List<DisplayProp> propsDisplay = new List<DisplayProp>();
        /// <summary>
        /// Several IP rows map to the same name, "ips".
        /// </summary>
        Dictionary<DisplayProp, string> dicDisplayPropToPropName = new Dictionary<DisplayProp, string>();
        #endregion PropDisplay
        public DlgNodeProperty(Node node)
        {
            InitializeComponent();

            this.node = node;

            // Number of IP rows added so far, used for the 1-based labels and to decide whether
            // ports are shown.
            int c = 0;
            foreach (string attrName in this.node.namesProperty)
            {
                PropertyInfo prop = this.node.GetType().GetProperty(attrName);

                // add property from list of address
                if (attrName == "ips")
                {
                    // A node with two addresses gets the rows "IP 1" and "IP 2", both tagged "ip".
                    foreach (string ip in ((List<string>)prop.GetValue(this.node, null)))
                    {
                        string label = "IP " + (c + 1).ToString();
                        DisplayProp propDisplay = new DisplayProp(label, ip, this);
                        propDisplay.tag = "ip";
                        AddDisplayPropToList(propDisplay, attrName);

                        c++;
                    }
                }
                else
                {
                    string label = this.node.GetLabelByName(prop.Name);
                    string value = prop.GetValue(this.node, null).ToString();
                    DisplayProp propDisplay = new DisplayProp(label, value, this);
                    if (attrName == "name")
                    {
                        propDisplay.tag = "name";
                    }
                    else if (attrName.Contains("port"))
                    {
                        propDisplay.tag = "port";
                    }

                    // Port rows are dropped while no IP row has been added yet, so a port named
                    // before "ips" in namesProperty never shows here.
                    if (!(propDisplay.tag == "port" && c == 0))
                    {
                        AddDisplayPropToList(propDisplay, attrName);
                    }
                }
            }
            dtgProperty.ItemsSource = propsDisplay;

            this.showNameOld = this.node.showName;
            chkbShowName.IsChecked = this.node.showName;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Taken before the rows are written back, since the name row may change node.name; it
            // goes first in the command content.
            string oldName = node.name;

            // set properties to node
            List<string> listAddress = new List<string>();
            // IP rows are collected in display order and then replace the whole ips list, so
            // deleted rows vanish and no IP rows leave an empty list.
            foreach (DisplayProp dispProp in propsDisplay)
            {
                string namePropInNode = dicDisplayPropToPropName[dispProp];
                PropertyInfo prop = this.node.GetType().GetProperty(namePropInNode);
                if (namePropInNode == "ips")
                {
                    listAddress.Add(dispProp.value);
                }
                else
                {
                    // The label is written back too, so renamed custom labels are kept on the
                    // node.
                    node.SetPropertyLabel(prop.Name, dispProp.label);
                    prop.SetValue(this.node, dispProp.value, null);
                }
            }
            // update property address list to node
            PropertyInfo propAddList = this.node.GetType().GetProperty("ips");
            propAddList.SetValue(this.node, listAddress, null);

            Command command = new Command("modifyNode");
            List<string> lisStrContent = new List<string>();
            lisStrContent.Add(oldName);
            lisStrContent.Add(JsonConvert.SerializeObject(node));
            // Content is a JSON array of two strings, the old name and the node's own JSON text.
            command.content = JsonConvert.SerializeObject(lisStrContent);
            node.mainPage.SendCommandToServer(command);
            
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            node.ShowName(this.showNameOld);
            this.DialogResult = false;
        }
        /// <summary>
        /// Indexes of the rows the grid has currently realized, kept up to date by the row loading
        /// and unloading handlers and read by AdjustColumnWidth.
        /// </summary>
        List<int> rowsVisible = new List<int>();
        private void dtgProperty_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            DataGridColumn column = dtgProperty.Columns[0];
            FrameworkElement element = column.GetCellContent(e.Row);
            DataGridCell cell = (DataGridCell)element.Parent;
            // Labels start read-only on every row; the selection handler re-enables them for
            // custom and port rows.
            cell.IsEnabled = false;

            int i = e.Row.GetIndex();
            
            DisplayProp propDisp = propsDisplay[i];
            // Custom properties are drawn grey, all others black.
            if (propDisp.IsCustomProperty())
            {
                e.Row.Foreground = new SolidColorBrush(Colors.LightGray);
            }
            else
            {
                e.Row.Foreground = new SolidColorBrush(Colors.Black);
            }
            rowsVisible.Add(i);
        }

        private void dtgProperty_UnloadingRow(object sender, DataGridRowEventArgs e)
        {
            rowsVisible.Remove(e.Row.GetIndex());
        }

        private string GetSelectedPropName(ref DataGridCell cell)
        {
            int indexColumnProp = 0;
            // Scrolling first makes the selected row's cells exist before GetCellContent is
            // called; the label cell is handed back through the ref argument.
            dtgProperty.ScrollIntoView(dtgProperty.SelectedItem, dtgProperty.Columns[indexColumnProp]);
            DisplayProp dispProp = dtgProperty.SelectedItem as DisplayProp;
            DataGridColumn column = dtgProperty.Columns[indexColumnProp];

            FrameworkElement element = column.GetCellContent(dtgProperty.SelectedItem);
            cell = (DataGridCell)element.Parent;

            return dicDisplayPropToPropName[dispProp];
        }

        private DataGridCell GetSelectedCell(int indexColumn)
        {
            dtgProperty.ScrollIntoView(dtgProperty.SelectedItem, dtgProperty.Columns[indexColumn]);
            DataGridColumn column = dtgProperty.Columns[indexColumn];

            FrameworkElement element = column.GetCellContent(dtgProperty.SelectedItem);
            return (DataGridCell)element.Parent;
        }

        public bool isSelectPortProperty = false;
        /// <summary>
        /// Custom rows get an editable label; port rows get an editable label but a locked value,
        /// and set isSelectPortProperty. Delete is enabled only when an IP row is selected.
        /// </summary>
        private void dtgProperty_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dtgProperty.SelectedItem != null)
            {
                DataGridCell cell = null;
                string nameProp = GetSelectedPropName(ref cell);

                if (nameProp.Contains("custom"))
                {
                    // set enable cell
                    cell.IsEnabled = true;
                }

                DataGridCell valCell = GetSelectedCell(1);

                if (nameProp.Contains("port"))
                {
                    cell.IsEnabled = true;
                    valCell.IsEnabled = false;
                    isSelectPortProperty = true;
                }
                else
                {
                    isSelectPortProperty = false;
                }

                if (nameProp == "ips")
                {
                    btnDeleteIP.IsEnabled = true;
                }
                else
                {
                    btnDeleteIP.IsEnabled = false;
                }
            }
        }
        
        private void btnAddIP_Click(object sender, RoutedEventArgs e)
        {
            // count IP 
            int countIP = 0;
            // Stays 0 when there are no IP rows, so the new IP then goes in at index 1, just after
            // the first row.
            int indexOfLastIP = 0;
            // With IP rows at 3 and 4, the new row is labelled "IP 3" and inserted at 5.
            for (int i = 0; i < propsDisplay.Count(); i++)
            {
                DisplayProp dispProp = propsDisplay[i];
                if (dispProp.tag == "ip")
                {
                    countIP++;
                    indexOfLastIP = i;
                }
            }
            // insert IP
            DisplayProp propIP = new DisplayProp("IP " + (countIP + 1).ToString(), "", this);
            propIP.tag = "ip";
            dicDisplayPropToPropName[propIP] = "ips";
            propsDisplay.Insert(indexOfLastIP + 1, propIP);

            // insert port if any
            if (countIP == 0)
            {
                int countPort = 0;
                foreach (string attrName in this.node.namesProperty)
                {
                    PropertyInfo prop = this.node.GetType().GetProperty(attrName);

                    if (attrName.Contains("port"))
                    {
                        string label = this.node.GetLabelByName(prop.Name);
                        string value = prop.GetValue(this.node, null).ToString();
                        DisplayProp propDisplay = new DisplayProp(label, value, this);
                        propDisplay.tag = "port";
                        dicDisplayPropToPropName[propDisplay] = attrName;

                        propsDisplay.Insert(indexOfLastIP + countPort + 2, propDisplay);

                        countPort++;
                    }
                }
            }

            // The grid is rebound because a plain List sends no change notifications.
            dtgProperty.ItemsSource = null;
            dtgProperty.ItemsSource = propsDisplay;
            dtgProperty.UpdateLayout();

            AdjustColumnWidth();
            // The new row is selected and edited in the value column so the address can be typed
            // right away.
            int indexColumnProp = 1;
            dtgProperty.ScrollIntoView(propIP, dtgProperty.Columns[indexColumnProp]);
            dtgProperty.SelectedItem = propIP;

            dtgProperty.Focus();
            dtgProperty.CurrentColumn = dtgProperty.Columns[indexColumnProp];
            dtgProperty.BeginEdit();
        }

        private void btnDeleteIP_Click(object sender, RoutedEventArgs e)
        {
            DisplayProp sele = dtgProperty.SelectedItem as DisplayProp;
            if (sele != null)
            {
                // After removal the row now at the deleted index is selected, or the one before it
                // if the deleted row was last.
                int i = propsDisplay.IndexOf(sele);
                propsDisplay.Remove(sele);
                dicDisplayPropToPropName.Remove(sele);
                
                // delete all port if no ip
                List<DisplayProp> propPorts = new List<DisplayProp>();
                int ipCount = 0;
                foreach (DisplayProp dispProp in propsDisplay)
                {
                    if (dispProp.tag == "ip")
                    {
                        ipCount++;
                    }
                    else if (dispProp.tag == "port")
                    {
                        propPorts.Add(dispProp);
                    }
                }
                // Removing the last IP row removes every port row as well; i then ends at the
                // position of the last port removed.
                if (ipCount == 0)
                {
                    foreach (DisplayProp dispProp in propPorts)
                    {
                        i = propsDisplay.IndexOf(dispProp);
                        propsDisplay.Remove(dispProp);
                        dicDisplayPropToPropName.Remove(dispProp);
                    }
                }

                dtgProperty.ItemsSource = null;
                dtgProperty.ItemsSource = propsDisplay;
                dtgProperty.UpdateLayout();

                if (i == propsDisplay.Count())
                {
                    i--;
                }
                dtgProperty.SelectedItem = propsDisplay[i];
            }
            AdjustColumnWidth();
        }

        private void dtgProperty_RowEditEnded(object sender, DataGridRowEditEndedEventArgs e)
        {
            // get row input
            DisplayProp dispProp = propsDisplay[e.Row.GetIndex()];

            string _namePropInNode = dicDisplayPropToPropName[dispProp];
            // An emptied label marks a cleared custom row: a property name ending in 2 gets the
            // label "Custom Property 3", and its value is cleared.
            if (dispProp.label == "") // its custom property
            {
                // Only the name's last character is read, so this expects a single trailing digit.
                int count = Convert.ToInt32(_namePropInNode.Last().ToString()) + 1;
                dispProp.label = "Custom Property " + count.ToString();
                dispProp.value = "";
            }
            if (dispProp.IsCustomProperty())
            {
                e.Row.Foreground = new SolidColorBrush(Colors.LightGray);
            }
            else
            {
                e.Row.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// Compares labels by character count; on a tie the first row wins, and null is returned if
        /// every label is empty.
        /// </summary>
        private DisplayProp GetLongestNameDisplayProp()
        {
            int width = 0;
            DisplayProp dispPropGet = null;
            foreach (DisplayProp dispProp in propsDisplay)
            {
                if (dispProp.label.Length > width)
                {
                    width = dispProp.label.Length;
                    dispPropGet = dispProp;
                }
            }
            return dispPropGet;
        }
        /// <summary>
        /// Scrolls the longest label into view before sizing column 1 to its cells, fixes that
        /// width in pixels, then scrolls to the top and back to the highest realized row. Expects
        /// at least one realized row and one property row.
        /// </summary>
        private void AdjustColumnWidth()
        {
            rowsVisible.Sort();
            int rowLastLoad = rowsVisible.Last();
            // get longest property name
            DisplayProp longestDP = GetLongestNameDisplayProp();
            dtgProperty.ScrollIntoView(longestDP, dtgProperty.Columns[0]);
            dtgProperty.Columns[1].Width = new DataGridLength(0, DataGridLengthUnitType.SizeToCells);
            DataGridColumn column2 = dtgProperty.Columns[1];
            dtgProperty.Columns[1].Width = new DataGridLength(column2.ActualWidth, DataGridLengthUnitType.Pixel);
            // scroll to original
            DisplayProp firstDP = propsDisplay[0];
            dtgProperty.ScrollIntoView(firstDP, dtgProperty.Columns[0]);
            DisplayProp lastDP = propsDisplay[rowLastLoad];
            dtgProperty.ScrollIntoView(lastDP, dtgProperty.Columns[0]);
        }
        /// <summary>
        /// Once sized, the view starts at the first property.
        /// </summary>
        private void dtgProperty_Loaded(object sender, RoutedEventArgs e)
        {
            AdjustColumnWidth();
            DisplayProp firstDP = propsDisplay[0];
            dtgProperty.ScrollIntoView(firstDP, dtgProperty.Columns[0]);
        }

        private void chkbShowName_Checked(object sender, RoutedEventArgs e)
        {
            // Guards calls made before node is assigned, such as while the XAML is still loading.
            if (node != null)
            {
                node.ShowName(true);
            }
        }

        private void chkbShowName_Unchecked(object sender, RoutedEventArgs e)
        {
            if (node != null)
            {
                node.ShowName(false);
            }
        }
    }
}
