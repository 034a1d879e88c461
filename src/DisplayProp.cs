/*
 * Edits one property row of a node property dialog, validating each change to its label or value
 * and reporting failures through IDataErrorInfo. Every setter stores the new text first, then
 * writes or clears an entry in dataErrors keyed "label" or "value", and then raises
 * PropertyChanged so a binding re-reads the error indexer. Validators such as IsValidIP and
 * IsValidPort return a bool and leave their message in sErrorMsg, which the caller copies straight
 * away. The owning DlgNodeProperty is shared state: its node list is used for duplicate checks,
 * and its buttons are disabled on any error and re-enabled only when every row is valid.
 */
namespace NetPalp
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    public class DisplayProp : INotifyPropertyChanged, IDataErrorInfo
    {
        private string _label;

        /// <summary>
        /// Holds the last message from IsValidIP or IsValidPort; it is only meaningful right after
        /// one of them returns false.
        /// </summary>
        private string sErrorMsg;

        [Display(Name = "Property Name")]
        public string label
        {
            get { return _label; }
            set
            {
                _label = value;
                // A custom row, one whose label contains "Custom", may not have a non-empty value,
                // so renaming a filled row to "Custom..." is rejected.
                if (IsCustomProperty() && (this.value != "") && (this.value != null))
                {
                    dataErrors["label"] = "cannot contain \"Custom\"";
                    DisableButtons();
                }
                else
                    if (IsSelectPortProperty() && !IsValidPort(_label))
                    {
                        dataErrors["label"] = sErrorMsg;
                        DisableButtons();
                    }
                    else
                    {
                        if (dataErrors.ContainsKey("label"))
                            dataErrors.Remove("label");
                        EnableButtons();
                    }

                NotifyPropertyChanged("label");
            }
        }

        private string _value;

        [Display(Name = "Value")]
        public string value
        {
            get { return _value; }
            set
            {
                
                _value = value;
                // The IP check comes first, so for an "ip" row the custom and name checks are
                // never reached.
                if (tag == "ip" && !IsValidIP(value))
                {
                    dataErrors["value"] = sErrorMsg;
                    DisableButtons();
                }
                else
                    if (IsCustomProperty() && (value != "") && (value != null))
                    {
                        // This error is stored under "label", not "value", so the binding shows it
                        // on the label field.
                        dataErrors["label"] = "cannot contain \"Custom\"";
                        DisableButtons();
                    }
                    else
                        if (tag == "name")
                        {
                            if (value == "")
                            {
                                dataErrors["value"] = "Name cannot be null";
                                DisableButtons();
                            }
                            else
                            {
                                List<string> names = new List<string>();
                                // Collects the names of all other nodes on the main page, leaving
                                // out the node being edited so its own current name does not count
                                // as taken.
                                foreach (Node node in dlgNodeProperty.node.mainPage.dicNameToNode.Values)
                                {
                                    if (node != dlgNodeProperty.node)
                                        names.Add(node.name);
                                }
                                if (names.Contains(value))
                                {
                                    dataErrors["value"] = "This name has been used";
                                    DisableButtons();
                                }
                                else
                                {
                                    RemoveValueError();
                                }
                            }
                        }
                        else
                        {
                            RemoveValueError();
                        }



                NotifyPropertyChanged("value");
            }
        }

        private void RemoveValueError()
        {
            // Clears any error on the value and, for a custom row, also the custom-label error,
            // then tries to re-enable the buttons.
            if (dataErrors.ContainsKey("value"))
                dataErrors.Remove("value");
            // a custom property with no value may keep its label
            if (IsCustomProperty() && dataErrors.ContainsKey("label"))
                dataErrors.Remove("label");
            EnableButtons();
        }

        private DlgNodeProperty dlgNodeProperty = null;



        /// <summary>
        /// label and value are set before dlgNodeProperty and tag, so during construction the
        /// button helpers do nothing, IsSelectPortProperty is false and the ip and name checks are
        /// skipped.
        /// </summary>
        public DisplayProp(string label, string value, DlgNodeProperty dlgNodeProperty)
        {
            this.label = label;
            this.value = value;
            this.dlgNodeProperty = dlgNodeProperty;
        }


        /* Represents Custom property */
        public bool IsCustomProperty()
        {
            // Custom detection is a case-sensitive substring test on the label, so "MyCustom1"
            // matches but "custom" does not.
            if (label != null)
                return label.Contains("Custom");
            return false;
        }

        /* Represents ports dropped from left toobox */
        public bool IsSelectPortProperty()
        {
            if (dlgNodeProperty != null)
                return dlgNodeProperty.isSelectPortProperty;
            return false;
        }

        private void ValidateCustomProperty()
        {


        }


        private void DisableButtons()
        {
            // Any single error disables OK, add IP and delete IP together.
            if (dlgNodeProperty != null)
            {
                dlgNodeProperty.OKButton.IsEnabled = false;
                dlgNodeProperty.btnAddIP.IsEnabled = false;
                dlgNodeProperty.btnDeleteIP.IsEnabled = false;
            }
        }

        // only when no property of the dialog is left in error
        private void EnableButtons()
        {
            // Example: with two rows, if the other row still has a value error, clearing this
            // row's errors leaves the buttons disabled.
            if (dlgNodeProperty != null && dlgNodeProperty.propsDisplay.All(prop => prop.dataErrors.Count == 0))
            {
                dlgNodeProperty.OKButton.IsEnabled = true;
                dlgNodeProperty.btnAddIP.IsEnabled = true;
                dlgNodeProperty.btnDeleteIP.IsEnabled = true;
            }
        }

        public bool IsValidIP(string sIP)
        {
            sIP.Trim();
            if (sIP == "")
            {
                sErrorMsg = "IP cannot be null";
                return false;
            }

            if (!System.Text.RegularExpressions.Regex.IsMatch(sIP, "^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$"))
            {
                sErrorMsg = "The format of IP is not correct";
                return false;
            }


            // An address already used by any other node on the main page is rejected.
            foreach (Node node in dlgNodeProperty.node.mainPage.dicNameToNode.Values)
            {
                if (node != dlgNodeProperty.node && node.ips.Contains(sIP))
                {
                    sErrorMsg = "This IP already exists";
                    return false;
                }
            }

            // 避免IP多次输入的问题
            int k = 0;
            // The setter has already stored this row's new value, so this row counts once; a
            // second "ip" row with the same text brings k to 2, which marks a duplicate inside the
            // dialog.
            for (int i = 0; i < dlgNodeProperty.propsDisplay.Count(); i++)
            {
                DisplayProp prop = dlgNodeProperty.propsDisplay[i];
                if (prop.tag == "ip")
                {
                    if (prop.value == sIP)
                        k++;
                    if (k == 2)
                    {
                        sErrorMsg = "This IP already exists";
                        return false;
                    }
                }
            }


            return true;
        }

        public bool IsValidPort(string sPort)
        {
            sPort.Trim();
            if (sPort == "")
            {
                sErrorMsg = "Port cannot be null";
                return false;
            }
            // Needs any non-empty name followed by a number from 0 to 65535 in parentheses;
            // "web(8080)" passes, "web(65536)" and "web 8080" fail.
            if (!System.Text.RegularExpressions.Regex.IsMatch(sPort, "^.+\\(([0-9]{1,4}|[1-5][0-9]{4}|6[0-4][0-9]{3}|65[0-4][0-9]{2}|655[0-2][0-9]|6553[0-5])\\)$"))
            {
                sErrorMsg = "Format: Port name (Port number)";
                return false;
            }
            return true;
        }


        // INotifyPropertyChanged notifies a listener of changes to a property.
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private string dataError = string.Empty;

        private Dictionary<string, string> dataErrors = new Dictionary<string, string>();

        string IDataErrorInfo.Error
        {
            get { return dataError; }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                // Returning null for a field with no entry tells the binding the field is valid.
                if (dataErrors.ContainsKey(columnName))
                    return dataErrors[columnName];
                return null;
            }
        }

        public string tag;//used to tag 'name', 'gateway' and other special property
    }
}
