/*
 * Edits a bus or link symbol's dash style, thickness and colour, showing the choices on a sample
 * line while the dialog is open. The symbol itself is only written in OK: values are copied over,
 * its geometry is adjusted for its type, and the whole symbol is serialized to JSON in a modifyBus
 * or modifyLink command sent through its main page. Cancel leaves the symbol unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json;

namespace NetPalp
{
    public partial class DlgLineProperty : ChildWindow
    {
        LineSymbol symbolLine = null;

        public DlgLineProperty(LineSymbol symbolLine)
        {
            InitializeComponent();

            this.symbolLine = symbolLine;

            if (symbolLine.isDashed)
            {
                rdbtnDash.IsChecked = true;
            }
            else
            {
                rdbtnSolid.IsChecked = true;
            }
            sliderWidth.Value = this.symbolLine.thickness;

            (lineSample.Stroke as SolidColorBrush).Color = this.symbolLine.color;
            colorPicker.SelectedColor = this.symbolLine.color;
            colorPicker.lineSample = lineSample;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string oldName = symbolLine.name;

            // IsChecked is nullable, so anything other than true counts as solid.
            symbolLine.isDashed = rdbtnDash.IsChecked == true;
            symbolLine.thickness = sliderWidth.Value;
            symbolLine.color = colorPicker.SelectedColor;

            Command command = null;
            // GetType().Equals is an exact type match, so a subclass of Bus or Link matches
            // neither branch.
            if (symbolLine.GetType().Equals(typeof(Bus)))
            {
                ((Bus)symbolLine).AdjustEnd();
                command = new Command("modifyBus");
            }
            else if (symbolLine.GetType().Equals(typeof(Link)))
            {
                ((Link)symbolLine).AdjustBorderLines();
                command = new Command("modifyLink");
            }
            // Serialized after the adjustment so the command carries the adjusted geometry.
            command.content = JsonConvert.SerializeObject(symbolLine);
            symbolLine.mainPage.SendCommandToServer(command);

            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void sliderWidth_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while the XAML is still loading, before the named elements are
            // assigned.
            if (sliderWidth != null)
            {
                txbWidth.Text = sliderWidth.Value.ToString();

                lineSample.StrokeThickness = sliderWidth.Value;
                // Collapsing and showing the sample again sends it back through layout with the
                // new thickness.
                lineSample.Visibility = Visibility.Collapsed;
                lineSample.Visibility = Visibility.Visible;
            }
        }

        private void rdbtnSolid_Checked(object sender, RoutedEventArgs e)
        {
            if (lineSample != null)
            {
                // An empty dash array draws a solid line.
                lineSample.StrokeDashArray.Clear();
            }
        }

        private void rdbtnDash_Checked(object sender, RoutedEventArgs e)
        {
            if (lineSample != null)
            {
                // A single entry is used for both dash and gap, so a lenDash of 4 draws 4 on and 4
                // off, in multiples of the stroke thickness.
                lineSample.StrokeDashArray.Add(symbolLine.lenDash);
            }
        }
    }
}
