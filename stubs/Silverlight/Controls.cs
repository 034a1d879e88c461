// Stand-in for Silverlight 5's controls and the SDK's ChildWindow and Label, as NetPalp uses them.
// Values are stored; nothing is laid out or drawn.
namespace System.Windows.Controls
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    public class Control : FrameworkElement
    {
        private FrameworkElement templateRoot;

        public object DefaultStyleKey { get; set; }

        public Brush Background { get; set; }

        public Brush Foreground { get; set; }

        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Always reports success, unlike Silverlight, where Focus returns false when the control
        /// cannot take focus.
        /// </summary>
        public bool Focus()
        {
            return true;
        }

        // Builds the Template of the Style for DefaultStyleKey in Themes/generic.xaml of that type's assembly.
        public bool ApplyTemplate()
        {
            if (this.templateRoot != null || !(this.DefaultStyleKey is Type))
                return false;
            this.templateRoot = XamlLoader.LoadTemplate((Type)this.DefaultStyleKey);
            if (this.templateRoot == null)
                return false;
            this.templateRoot.Parent = this;
            this.OnApplyTemplate();
            return true;
        }

        public virtual void OnApplyTemplate()
        {
        }

        // Protected in Silverlight; public here (stand-in addition) so that tests reach a template's parts.
        public DependencyObject GetTemplateChild(string childName)
        {
            return this.templateRoot == null ? null : this.templateRoot.FindName(childName) as DependencyObject;
        }

        internal override IEnumerable<FrameworkElement> LiveChildren()
        {
            return this.templateRoot == null ? new FrameworkElement[0] : new[] { this.templateRoot };
        }
    }

    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get
            {
                return this.content;
            }

            set
            {
                this.content = value;
                this.Adopt(value);
            }
        }

        internal override IEnumerable<FrameworkElement> LiveChildren()
        {
            List<FrameworkElement> children = new List<FrameworkElement>(base.LiveChildren());
            if (this.content is FrameworkElement)
                children.Add((FrameworkElement)this.content);
            return children;
        }
    }

    public class UserControl : ContentControl
    {
    }

    public class UIElementCollection : Collection<FrameworkElement>
    {
        private readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Reparents an element that already has a parent, unlike Silverlight, which throws when
        /// the element is already another element's child.
        /// </summary>
        protected override void InsertItem(int index, FrameworkElement item)
        {
            base.InsertItem(index, item);
            this.owner.Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            this.Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<FrameworkElement> LiveChildren()
        {
            return this.Children;
        }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.Register("Left", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty TopProperty = DependencyProperty.Register("Top", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.Register("ZIndex", typeof(int), typeof(Canvas), null);
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public class TextBox : Control
    {
        private string text = string.Empty;

        public string Text
        {
            get
            {
                return this.text;
            }

            set
            {
                this.text = value;
                if (this.TextChanged != null)
                    this.TextChanged(this, new TextChangedEventArgs());
            }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class Button : ButtonBase
    {
    }

    public class CheckBox : ToggleButton
    {
    }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        // A radio button stays checked when clicked, and checking it unchecks the others of its group in its panel.
        protected override void OnClick()
        {
            this.IsChecked = true;
        }

        /// <summary>
        /// Clears only same-group buttons in the same Panel, even when a GroupName is set. In
        /// Silverlight, a GroupName groups buttons across the visual tree, not within one panel.
        /// </summary>
        protected override void OnChecked()
        {
            Panel panel = this.Parent as Panel;
            if (panel == null)
                return;
            foreach (FrameworkElement e in panel.Children)
            {
                RadioButton other = e as RadioButton;
                if (other != null && other != this && other.GroupName == this.GroupName)
                    other.IsChecked = false;
            }
        }
    }

    public class Slider : RangeBase
    {
    }

    public class ProgressBar : RangeBase
    {
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class Label : ContentControl
    {
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public class ChildWindow : ContentControl
    {
        // Stand-in addition: the windows shown and not yet closed, as the user sees them, oldest first.
        public static readonly List<ChildWindow> openWindows = new List<ChildWindow>();

        private bool? dialogResult;

        public bool? DialogResult
        {
            get
            {
                return this.dialogResult;
            }

            set
            {
                this.dialogResult = value;
                if (openWindows.Remove(this) && this.Closed != null)
                    this.Closed(this, EventArgs.Empty);
            }
        }

        public event EventHandler Closed;

        public void Show()
        {
            this.dialogResult = null;
            openWindows.Add(this);
            this.GoLive();
            this.RaiseGotFocus();
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;

        // Stand-in addition: the user clicks the button; nothing happens while it is disabled.
        public void UserClick()
        {
            if (!this.IsEnabled)
                return;
            this.OnClick();
            if (this.Click != null)
                this.Click(this, new RoutedEventArgs());
        }

        protected virtual void OnClick()
        {
        }
    }

    public class ToggleButton : ButtonBase
    {
        private bool? isChecked = false;

        public bool? IsChecked
        {
            get
            {
                return this.isChecked;
            }

            set
            {
                // Setting null raises Unchecked here, whereas Silverlight raises Indeterminate for
                // null.
                if (this.isChecked == value)
                    return;
                this.isChecked = value;
                if (value == true)
                {
                    this.OnChecked();
                    if (this.Checked != null)
                        this.Checked(this, new RoutedEventArgs());
                }
                else if (this.Unchecked != null)
                    this.Unchecked(this, new RoutedEventArgs());
            }
        }

        public event EventHandler<RoutedEventArgs> Checked;

        public event EventHandler<RoutedEventArgs> Unchecked;

        protected override void OnClick()
        {
            this.IsChecked = this.IsChecked != true;
        }

        protected virtual void OnChecked()
        {
        }
    }

    public class RangeBase : Control
    {
        private double value;

        public double Maximum { get; set; } = 1;

        public double Value
        {
            get
            {
                return this.value;
            }

            set
            {
                // There is no Minimum and no coercion, so any value is stored, unlike
                // Silverlight's RangeBase, which keeps Value within Minimum and Maximum. The
                // event's arguments here carry no old or new value.
                if (this.value == value)
                    return;
                this.value = value;
                if (this.ValueChanged != null)
                    this.ValueChanged(this, new RoutedPropertyChangedEventArgs<double>());
            }
        }

        public event EventHandler<RoutedPropertyChangedEventArgs<double>> ValueChanged;
    }
}
