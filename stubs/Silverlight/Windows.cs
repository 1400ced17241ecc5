// Stands in for Silverlight's System.Windows: the application, the XAML loader and the plug-in's start
// and frame. Elements hold data only: no layout, drawing or sound.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X, Y;
    }

    public class RoutedEventArgs : EventArgs { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        internal readonly Dictionary<string, object> names = new Dictionary<string, object>();
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        /// <summary>
        /// Resources is a plain list here, so XAML items are added without keys, whereas
        /// Silverlight's is a ResourceDictionary looked up by x:Key.
        /// </summary>
        public List<object> Resources { get; } = new List<object>();
        public event RoutedEventHandler Loaded;

        public object FindName(string name) {
            return names.TryGetValue(name, out var found) ? found : null;
        }

        internal void OnLoaded() {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Application
    {
        public UIElement RootVisual { get; set; }
        public event EventHandler Startup;

        internal void OnStartup() {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        // Loads the XAML page that the component's assembly embeds under the name that follows "component/".
        public static void LoadComponent(object component, Uri resourceLocator) {
            var path = resourceLocator.OriginalString;
            var name = path.Substring(path.IndexOf("component/") + "component/".Length);
            using (var xaml = component.GetType().Assembly.GetManifestResourceStream(name))
                Fill(component, XElement.Load(xaml), (FrameworkElement)component);
        }

        /// <summary>
        /// Attribute text goes through Convert.ChangeType or Enum.Parse only, with none of the type
        /// converters or markup extensions that Silverlight's XAML parser applies.
        /// </summary>
        static void Fill(object target, XElement xaml, FrameworkElement scope) {
            var type = target.GetType();
            foreach (var a in xaml.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.LocalName != "Class")) {
                EventInfo ev;
                PropertyInfo p;
                if (a.Name.LocalName == "Name")
                    scope.names[a.Value] = target;
                else if ((ev = type.GetEvent(a.Name.LocalName)) != null)
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, scope, a.Value));
                else if ((p = type.GetProperty(a.Name.LocalName)).PropertyType.IsEnum)
                    p.SetValue(target, Enum.Parse(p.PropertyType, a.Value));
                else
                    p.SetValue(target, Convert.ChangeType(a.Value, p.PropertyType, CultureInfo.InvariantCulture));
            }
            foreach (var child in xaml.Elements()) {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot >= 0) {
                    var list = (IList)type.GetProperty(child.Name.LocalName.Substring(dot + 1)).GetValue(target);
                    foreach (var item in child.Elements())
                        list.Add(Create(item, scope));
                }
                else if (target is Panel panel)
                    panel.Children.Add((UIElement)Create(child, scope));
                else
                    ((UserControl)target).Content = (UIElement)Create(child, scope);
            }
        }

        static object Create(XElement xaml, FrameworkElement scope) {
            // Element types are found by local name among this assembly's types, ignoring the XML
            // namespace that Silverlight maps to CLR namespaces.
            var type = typeof(Application).Assembly.GetTypes().First(t => t.Name == xaml.Name.LocalName);
            var element = Activator.CreateInstance(type);
            Fill(element, xaml, scope);
            return element;
        }
    }

    // The plug-in's part: it starts the application and renders frames.
    public static class Plugin
    {
        public static void Start(Application app) {
            app.OnStartup();
            Load(app.RootVisual);
        }

        public static void RenderFrame() {
            Storyboard.Tick();
        }

        static void Load(UIElement element) {
            (element as FrameworkElement)?.OnLoaded();
            if (element is UserControl control)
                Load(control.Content);
            if (element is Panel panel)
                foreach (var child in panel.Children.ToArray())
                    Load(child);
        }
    }
}

// Only named in usings: a namespace needs a type to exist.
namespace System.Windows.Browser { class HtmlPage { } }
namespace System.Windows.Ink { class Stroke { } }
namespace System.Windows.Threading { class Dispatcher { } }
