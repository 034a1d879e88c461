/*
 * Lets the user pick one of seventy fixed colors from toggle buttons, each button's background
 * brush being the color it offers. A click unchecks all buttons, checks the clicked one, stores
 * its color in the SelectedColor dependency property and recolors the stroke of a sample line that
 * the host supplies.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;

namespace NetPalp
{ 
    public partial class ColorPicker : UserControl
    {
        /// <summary>
        /// Must be set before any button is clicked, with a SolidColorBrush stroke, because
        /// Color_Click casts and mutates that brush.
        /// </summary>
        public Line lineSample = null;
        List<ToggleButton> buttons = null;

        public ColorPicker()
        {
            InitializeComponent();
            // Every listed button's Background must be a SolidColorBrush, or the casts in the
            // setter and the click handler throw.
            buttons = new List<ToggleButton> 
            { btn0, btn1, btn2, btn3, btn4, btn5, btn6, btn7, btn8, btn9, btn10
            , btn11, btn12, btn13, btn14, btn15, btn16, btn17, btn18, btn19, btn20, btn21
            , btn22, btn23, btn24, btn25, btn26, btn27, btn28, btn29, btn30, btn31, btn32
            , btn33, btn34, btn35, btn36, btn37, btn38, btn39, btn40, btn41, btn42, btn43
            , btn44, btn45, btn46, btn47, btn48, btn49, btn50, btn51, btn52, btn53, btn54
            , btn55, btn56, btn57, btn58, btn59, btn60, btn61, btn62, btn63, btn64, btn65
            , btn66, btn67, btn68, btn69
            };
        }
        public static readonly DependencyProperty SelectedColorProperty =
        DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker), null);

        public Color SelectedColor
        {
            get
            {
                return (Color)GetValue(SelectedColorProperty);
            }
            set
            {
                SetValue(SelectedColorProperty, value);
                // This loop only checks matching buttons and leaves the others as they are;
                // Color_Click unchecks all of them first.
                foreach (ToggleButton b in buttons)
                {
                    if (((SolidColorBrush)b.Background).Color == SelectedColor)
                    {
                        b.IsChecked = true;
                        
                    }
                }
            }

        }

        private void Color_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton _b in buttons)
            {
                _b.IsChecked = false;
            }
            ToggleButton button = sender as ToggleButton;
            button.IsChecked = true;

            SelectedColor = ((SolidColorBrush)button.Background).Color;
            ((SolidColorBrush)lineSample.Stroke).Color = SelectedColor;
        }

    }
    
}
