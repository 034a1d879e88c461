/*
 * Holds a device's properties for JSON, where OptIn writes only the [JsonProperty] members,
 * including its canvas position through x and y. Renaming keeps mainPage.dicNameToNode keyed by
 * the new name. namesProperty and GetLabelByName together give the editable properties and their
 * captions. OnApplyTemplate binds the name text and the selection rectangle. The name setter and
 * ShowName tolerate running before that step, but stateSelect does not.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Newtonsoft.Json;

namespace NetPalp
{
    // A device on the map: its name, IP addresses, ports (label "Name(number)", value read-only) and custom properties.
    [JsonObject(MemberSerialization.OptIn)]
    public class Node : Symbol
    {
        private static readonly string[] namesPort = { "port0", "port1", "port2" };
        private static readonly string[] namesCustom = { "custom0", "custom1", "custom2" };

        private TextBlock txbName = null;
        private Rectangle rectSelect = null;

        public MainPage mainPage;

        /// <summary>
        /// Keyed by property name, such as "port1". The presence of a port's key is also what makes
        /// namesProperty list that port.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, string> labels = new Dictionary<string, string>();

        public Node()
        {
            this.DefaultStyleKey = typeof(Node);
            // Fixed at 40x40. ZIndex 3 keeps nodes above links, which use 1.
            this.Width = this.Height = 40;
            this.SetValue(Canvas.ZIndexProperty, 3);
        }

        [JsonProperty]
        public override string name
        {
            get
            {
                return base.name;
            }

            set
            {
                // Re-keys only when the old name was in the map. Renaming "A" to "B" removes "A"
                // and maps "B" to this node, overwriting any node already under "B". A node that
                // is not in the map stays out of it.
                if (mainPage != null && mainPage.dicNameToNode.Remove(base.name))
                    mainPage.dicNameToNode[value] = this;
                base.name = value;
                if (txbName != null)
                    txbName.Text = value;
            }
        }

        [JsonProperty]
        public List<string> ips { get; set; } = new List<string>();

        [JsonProperty]
        public string port0 { get; set; } = "";

        [JsonProperty]
        public string port1 { get; set; } = "";

        [JsonProperty]
        public string port2 { get; set; } = "";

        [JsonProperty]
        public string custom0 { get; set; } = "";

        [JsonProperty]
        public string custom1 { get; set; } = "";

        [JsonProperty]
        public string custom2 { get; set; } = "";

        [JsonProperty]
        public bool showName { get; set; } = true;

        [JsonProperty]
        public double x
        {
            // The position is Canvas.Left and Top, so deserialized x and y place the node on the
            // canvas.
            get { return (double)this.GetValue(Canvas.LeftProperty); }
            set { this.SetValue(Canvas.LeftProperty, value); }
        }

        [JsonProperty]
        public double y
        {
            get { return (double)this.GetValue(Canvas.TopProperty); }
            set { this.SetValue(Canvas.TopProperty, value); }
        }

        // name, ips, the ports the device has, then the custom properties
        public List<string> namesProperty
        {
            get
            {
                List<string> names = new List<string> { "name", "ips" };
                foreach (string namePort in namesPort)
                {
                    if (labels.ContainsKey(namePort))
                        names.Add(namePort);
                }
                names.AddRange(namesCustom);
                return names;
            }
        }

        public override SymbolSelectState stateSelect
        {
            get
            {
                return _stateSelect;
            }

            set
            {
                _stateSelect = value;
                // Needs OnApplyTemplate first, because rectSelect is null before it.
                rectSelect.Visibility = value == SymbolSelectState.Normal ? Visibility.Collapsed : Visibility.Visible;
                rectSelect.Stroke = new SolidColorBrush(value == SymbolSelectState.Selecting ? Colors.LightGray : Colors.Black);
            }
        }

        public string GetLabelByName(string nameProp)
        {
            string label;
            if (labels.TryGetValue(nameProp, out label))
                return label;
            // Unlabelled custom names get a 1-based caption from their digits: "custom2" gives
            // "Custom Property 3". A non-numeric suffix makes int.Parse throw. Any other
            // unlabelled name gives "Name".
            if (nameProp.StartsWith("custom"))
                return "Custom Property " + (int.Parse(nameProp.Substring(6)) + 1).ToString();
            return "Name";
        }

        public void SetPropertyLabel(string nameProp, string label)
        {
            labels[nameProp] = label;
        }

        public void ShowName(bool show)
        {
            this.showName = show;
            if (txbName != null)
                txbName.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            txbName = GetTemplateChild("txbName") as TextBlock;
            rectSelect = GetTemplateChild("rectSelect") as Rectangle;
            // Applies a name and showName that were set before the template existed, when the name
            // setter and ShowName skipped the null txbName.
            txbName.Text = this.name;
            ShowName(this.showName);
        }
    }
}
