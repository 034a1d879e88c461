/*
 * A ToggleButton whose default style key is its own type, so it picks up its own template.
 */
namespace NetPalp
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public class DropDownButton : ToggleButton
    {
        public DropDownButton()
        {
            this.DefaultStyleKey = typeof(DropDownButton);
        }
    }
}
