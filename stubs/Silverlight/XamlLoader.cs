// Stand-in for Silverlight's XAML parser: builds a component's XAML, or a control's template from
// Themes/generic.xaml, out of the embedded resources. Members the stand-in does not have, markup extensions
// ({Binding}, {TemplateBinding}) and styles in Resources are passed over.
namespace System.Windows
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Xml.Linq;

    internal static class XamlLoader
    {
        private static readonly XNamespace xamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";

        // each assembly's Themes/generic.xaml, read once (null where it has none)
        private static readonly Dictionary<Assembly, XElement> themes = new Dictionary<Assembly, XElement>();

        private static readonly string[] presentation =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives",
            "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Imaging"
        };

        // Opens the resource at path ("Images/X.png", "Themes/generic.xaml") of an assembly; throws when missing.
        internal static Stream OpenResource(Assembly assembly, string path)
        {
            string name = assembly.GetName().Name + "." + path.TrimStart('/').Replace('/', '.');
            Stream stream = assembly.GetManifestResourceStream(name);
            if (stream == null)
                throw new IOException("Resource not found: " + name);
            return stream;
        }

        // uri: "/Assembly;component/Path.xaml"
        internal static void LoadComponent(object component, Uri uri)
        {
            string[] parts = uri.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            XElement root;
            using (Stream stream = OpenResource(assembly, parts[1]))
                root = XDocument.Load(stream).Root;
            Dictionary<string, object> names = new Dictionary<string, object>();
            FrameworkElement element = component as FrameworkElement;
            if (element != null)
                element.names = names;
            Build(root, component, component, names);
        }

        internal static FrameworkElement LoadTemplate(Type key)
        {
            XElement dictionary;
            if (!themes.TryGetValue(key.Assembly, out dictionary))
            {
                try
                {
                    using (Stream stream = OpenResource(key.Assembly, "Themes/generic.xaml"))
                        dictionary = XDocument.Load(stream).Root;
                }
                catch (IOException)
                {
                    dictionary = null;
                }
                themes[key.Assembly] = dictionary;
            }
            if (dictionary == null)
                return null;
            foreach (XElement style in dictionary.Elements().Where(e => e.Name.LocalName == "Style"))
            {
                string[] target = ((string)style.Attribute("TargetType")).Split(':');
                XNamespace ns = target.Length == 2 ? style.GetNamespaceOfPrefix(target[0]) : style.GetDefaultNamespace();
                if (ResolveType(ns, target[target.Length - 1]) != key)
                    continue;
                // <Setter Property="Template"><Setter.Value><ControlTemplate><root visual>
                XElement setter = style.Elements().Single(e => (string)e.Attribute("Property") == "Template");
                Dictionary<string, object> names = new Dictionary<string, object>();
                FrameworkElement root = (FrameworkElement)Build(setter.Elements().First().Elements().First().Elements().First(), null, null, names);
                root.names = names;
                return root;
            }
            return null;
        }

        private static Type ResolveType(XNamespace ns, string name)
        {
            string uri = ns.NamespaceName;
            string[] clrNamespaces = uri.StartsWith("clr-namespace:") ? new[] { uri.Substring(14).Split(';')[0] }
                : uri.EndsWith("/sdk") ? new[] { "System.Windows.Controls" }
                : uri.EndsWith("/interactions") ? new[] { "Microsoft.Expression.Interactivity.Core" }
                : presentation;
            foreach (string clr in clrNamespaces)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = assembly.GetType(clr + "." + name);
                    if (type != null)
                        return type;
                }
            }
            return null;
        }

        private static object Build(XElement element, object obj, object component, Dictionary<string, object> names)
        {
            if (obj == null)
            {
                Type type = ResolveType(element.Name.Namespace, element.Name.LocalName);
                // An element whose type can't be resolved gives null here, so it is dropped along
                // with its whole subtree, unlike Silverlight, which fails the load with a
                // XamlParseException.
                if (type == null)
                    return null;
                obj = Activator.CreateInstance(type);
            }
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (attribute.IsNamespaceDeclaration || attribute.Value.StartsWith("{"))
                    continue;
                if (attribute.Name.Namespace == xamlNs)
                {
                    if (name == "Name")
                        names[attribute.Value] = obj;
                    continue;
                }
                EventInfo ev = obj.GetType().GetEvent(name);
                if (ev != null && component != null)
                {
                    MethodInfo handler = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, component, handler));
                }
                else if (name.Contains('.'))
                    SetAttached(element, name, obj, attribute.Value);
                else
                    SetProperty(obj, name, attribute.Value);
            }
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (name.Contains('.'))
                {
                    PropertyInfo property = obj.GetType().GetProperty(name.Substring(name.IndexOf('.') + 1));
                    if (property == null)
                        continue;
                    IList list = property.CanWrite ? null : property.GetValue(obj) as IList;
                    foreach (XElement item in child.Elements())
                    {
                        object value = Build(item, null, component, names);
                        if (list != null)
                            list.Add(value);
                        else
                            property.SetValue(obj, value);
                    }
                    continue;
                }
                object content = Build(child, null, component, names);
                if (content == null)
                    continue;
                // Child content goes only into a Panel's Children or a ContentControl's Content
                // and is dropped for any other parent, unlike Silverlight, which places it through
                // the type's ContentProperty attribute, such as a Border's Child.
                if (obj is Panel)
                    ((Panel)obj).Children.Add((FrameworkElement)content);
                else if (obj is ContentControl)
                    ((ContentControl)obj).Content = content;
            }
            return obj;
        }

        private static void SetProperty(object obj, string name, string value)
        {
            PropertyInfo property = obj.GetType().GetProperty(name);
            if (property != null && property.CanWrite)
                property.SetValue(obj, Convert(value, property.PropertyType));
        }

        // "Canvas.Left": the owner type's static LeftProperty.
        private static void SetAttached(XElement element, string name, object obj, string value)
        {
            string[] parts = name.Split('.');
            Type owner = ResolveType(element.GetDefaultNamespace(), parts[0]);
            FieldInfo field = owner == null ? null : owner.GetField(parts[1] + "Property", BindingFlags.Public | BindingFlags.Static);
            DependencyObject target = obj as DependencyObject;
            if (field != null && target != null)
            {
                DependencyProperty dp = (DependencyProperty)field.GetValue(null);
                target.SetValue(dp, Convert(value, dp.type));
            }
        }

        private static object Convert(string value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
                return value;
            if (type.IsEnum)
                return Enum.Parse(type, value);
            if (type == typeof(Color))
                return Color.Parse(value);
            if (type == typeof(Brush))
                return new SolidColorBrush(Color.Parse(value));
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
