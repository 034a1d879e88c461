// Stand-in for the Silverlight 5 runtime: the System.Windows core that NetPalp uses. Values are stored; nothing is
// laid out or drawn. Members marked "stand-in addition" play the host or the user and are not Silverlight's.
namespace System.Windows
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public struct Point
    {
        public Point(double x, double y)
            : this()
        {
            this.X = x;
            this.Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    public class PropertyMetadata
    {
    }

    public class DependencyProperty
    {
        internal readonly Type type;

        private DependencyProperty(Type type)
        {
            this.type = type;
        }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            // The name, owner type and metadata are ignored, so no default value or change
            // callback from PropertyMetadata applies. An unset property reads as its type's
            // default, which is 0.0 for Canvas.Left.
            return new DependencyProperty(propertyType);
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (this.values.TryGetValue(dp, out value))
                return value;
            return dp.type.IsValueType ? Activator.CreateInstance(dp.type) : null;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            // Stores any object without a type check, unlike Silverlight, which throws on a value
            // of the wrong type.
            this.values[dp] = value;
        }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
    }

    public class FrameworkElement : DependencyObject
    {
        internal Dictionary<string, object> names;
        internal bool isLive;
        internal string visualState;

        public double Width { get; set; } = double.NaN;

        public double Height { get; set; } = double.NaN;

        public double ActualWidth
        {
            // Derived from Width, or 0 when Width is unset, with no layout pass. Silverlight's
            // ActualWidth comes from layout.
            get { return double.IsNaN(this.Width) ? 0 : this.Width; }
        }

        public double ActualHeight
        {
            get { return double.IsNaN(this.Height) ? 0 : this.Height; }
        }

        public Visibility Visibility { get; set; }

        public double Opacity { get; set; } = 1;

        public Cursor Cursor { get; set; }

        public object DataContext { get; set; }

        public FrameworkElement Parent { get; internal set; }

        public event EventHandler<RoutedEventArgs> Loaded;

        public event EventHandler<RoutedEventArgs> GotFocus;

        public event EventHandler LayoutUpdated;

        public event MouseButtonEventHandler MouseLeftButtonDown;

        public event MouseButtonEventHandler MouseLeftButtonUp;

        public event MouseButtonEventHandler MouseRightButtonDown;

        public event MouseEventHandler MouseMove;

        public event MouseEventHandler MouseEnter;

        public event MouseEventHandler MouseLeave;

        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.Parent)
            {
                object found;
                if (e.names != null)
                    return e.names.TryGetValue(name, out found) ? found : null;
            }
            return null;
        }

        public virtual void UpdateLayout()
        {
            if (this.LayoutUpdated != null)
                this.LayoutUpdated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Always succeeds and captures nothing, unlike Silverlight, where capture can fail, for
        /// example when the left button is not pressed.
        /// </summary>
        public bool CaptureMouse()
        {
            return true;
        }

        public void ReleaseMouseCapture()
        {
        }

        // Stand-in addition: the user's mouse over this element at a point. eventName is one of MouseLeftButtonDown,
        // MouseLeftButtonUp, MouseRightButtonDown, MouseMove (these bubble through Parent until handled), MouseEnter, MouseLeave.
        public void UserMouse(string eventName, Point point, int clickCount = 1)
        {
            MouseButtonEventArgs args = new MouseButtonEventArgs(point, clickCount);
            args.OriginalSource = this;
            for (FrameworkElement e = this; e != null && !args.Handled; e = e.Parent)
            {
                switch (eventName)
                {
                    case "MouseLeftButtonDown":
                        e.MouseLeftButtonDown?.Invoke(e, args);
                        break;
                    case "MouseLeftButtonUp":
                        e.MouseLeftButtonUp?.Invoke(e, args);
                        break;
                    case "MouseRightButtonDown":
                        e.MouseRightButtonDown?.Invoke(e, args);
                        break;
                    case "MouseMove":
                        e.MouseMove?.Invoke(e, args);
                        break;
                    case "MouseEnter":
                        e.MouseEnter?.Invoke(e, args);
                        return;
                    case "MouseLeave":
                        e.MouseLeave?.Invoke(e, args);
                        return;
                    default:
                        throw new ArgumentException(eventName);
                }
            }
        }

        internal void RaiseGotFocus()
        {
            if (this.GotFocus != null)
                this.GotFocus(this, new RoutedEventArgs());
        }

        // The element enters the live tree: templates applied, children made live, then Loaded.
        internal void GoLive()
        {
            if (this.isLive)
                return;
            this.isLive = true;
            Control control = this as Control;
            if (control != null)
                control.ApplyTemplate();
            foreach (FrameworkElement child in this.LiveChildren())
                child.GoLive();
            this.OnGoingLive();
            if (this.Loaded != null)
                this.Loaded(this, new RoutedEventArgs());
        }

        internal virtual IEnumerable<FrameworkElement> LiveChildren()
        {
            return new FrameworkElement[0];
        }

        internal virtual void OnGoingLive()
        {
        }

        internal void Adopt(object child)
        {
            FrameworkElement element = child as FrameworkElement;
            if (element == null)
                return;
            element.Parent = this;
            if (this.isLive)
                element.GoLive();
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplateVisualStateAttribute : Attribute
    {
        public string Name { get; set; }

        public string GroupName { get; set; }
    }

    public class VisualStateGroup : DependencyObject
    {
    }

    public class VisualState : DependencyObject
    {
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            this.ExceptionObject = ex;
            this.Handled = handled;
        }

        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }

    public class SilverlightHost
    {
        public Uri Source { get; internal set; }
    }

    public class Deployment
    {
        private static readonly Deployment current = new Deployment();

        public static Deployment Current
        {
            get { return current; }
        }

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class Application
    {
        private FrameworkElement rootVisual;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public FrameworkElement RootVisual
        {
            get
            {
                return this.rootVisual;
            }

            set
            {
                this.rootVisual = value;
                value.GoLive();
            }
        }

        public event EventHandler<StartupEventArgs> Startup;

        public event EventHandler Exit;

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }

        // Stand-in addition: what the plug-in does when the page loads the app from the address source.
        public void Start(Uri source)
        {
            this.Host.Source = source;
            SynchronizationContext.SetSynchronizationContext(Deployment.Current.Dispatcher.context);
            if (this.Startup != null)
                this.Startup(this, new StartupEventArgs());
        }

        internal bool ReportUnhandled(Exception ex)
        {
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            if (this.UnhandledException != null)
                this.UnhandledException(this, args);
            return args.Handled;
        }
    }
}

namespace System.Windows.Threading
{
    using System.Collections.Concurrent;
    using System.Threading;

    public class Dispatcher
    {
        internal readonly SynchronizationContext context;
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public Dispatcher()
        {
            this.context = new DispatcherSynchronizationContext(this);
        }

        public void BeginInvoke(Action a)
        {
            // Only queues the action, and nothing runs until RunNext is called. Silverlight's
            // dispatcher runs queued work on the UI thread by itself.
            this.queue.Add(a);
        }

        // Stand-in addition: runs the next queued action, waiting up to timeout for one; false when none came.
        // An exception from the action goes to Application.UnhandledException and is thrown on when not handled there.
        public bool RunNext(TimeSpan timeout)
        {
            Action a;
            if (!this.queue.TryTake(out a, timeout))
                return false;
            try
            {
                a();
            }
            catch (Exception ex)
            {
                if (Application.Current == null || !Application.Current.ReportUnhandled(ex))
                    throw;
            }
            return true;
        }
    }

    internal class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            this.dispatcher.BeginInvoke(delegate { d(state); });
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();
    }

    public class HtmlWindow
    {
        // The browser's part: the script goes to standard error, as to the browser's console.
        public object Eval(string code)
        {
            Console.Error.WriteLine(code);
            // Nothing is executed, so null comes back whatever the script would return in a
            // browser.
            return null;
        }
    }
}

namespace Microsoft.Expression.Interactivity.Core
{
    using System.Windows;

    public class ExtendedVisualStateManager
    {
        public static bool GoToElementState(FrameworkElement stateGroupsRoot, string stateName, bool useTransitions)
        {
            // Records any name and returns true, unlike the real ExtendedVisualStateManager, which
            // returns false when the state is not found.
            stateGroupsRoot.visualState = stateName;
            return true;
        }

        // Stand-in addition: the state that GoToElementState last put the element in.
        public static string GetElementState(FrameworkElement stateGroupsRoot)
        {
            return stateGroupsRoot.visualState;
        }
    }
}

namespace System.Windows.Documents
{
    // Only named by NetPalp's using directives.
    internal class NamespacePlaceholder
    {
    }
}

namespace System.Windows.Ink
{
    // Only named by NetPalp's using directives.
    internal class NamespacePlaceholder
    {
    }
}

namespace System.Windows.Media.Animation
{
    // Only named by NetPalp's using directives.
    internal class NamespacePlaceholder
    {
    }
}
