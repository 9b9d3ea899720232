// Stand-in for the Windows Phone 7 host (Silverlight): the run-time XAML loader behind
// Application.LoadComponent. It reads the .xaml embedded in the component's assembly and builds it
// into the component: elements by type (the presentation namespace, clr-namespace: prefixes),
// attributes (converted to the property's type), property elements, content properties, x:Name in
// the component's namescope, {StaticResource}, {Binding}, event handlers on the component and the
// attached Canvas / Storyboard properties.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    /// <summary>
    /// Failures here surface as InvalidOperationException, FormatException, IOException and the
    /// like, with no line or position, whereas Silverlight reports faults in markup as
    /// XamlParseException.
    /// </summary>
    internal static class XamlLoader
    {
        private const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string ComponentMarker = ";component/";
        private static Dictionary<string, Type> presentationTypes;

        /// <summary>Loads "/Assembly;component/File.xaml" into the component.</summary>
        internal static void Load(object component, Uri resourceLocator)
        {
            if (component == null) throw new ArgumentNullException("component");
            if (resourceLocator == null) throw new ArgumentNullException("resourceLocator");
            var path = resourceLocator.OriginalString.TrimStart('/');
            int marker = path.IndexOf(ComponentMarker, StringComparison.OrdinalIgnoreCase);
            if (marker < 0) throw new ArgumentException("The URI does not name a component: " + resourceLocator.OriginalString);
            var assembly = FindAssembly(path.Substring(0, marker)) ?? component.GetType().Assembly;
            var resourceName = path.Substring(marker + ComponentMarker.Length);
            // The build embeds each .xaml under its file name.
            var stream = assembly.GetManifestResourceStream(resourceName)
                ?? assembly.GetManifestResourceStream(Path.GetFileName(resourceName));
            if (stream == null) throw new IOException("The XAML resource " + resourceLocator.OriginalString + " was not found.");
            XDocument document;
            using (stream) document = XDocument.Load(stream);
            new Builder(component, assembly).BuildRoot(document.Root);
        }

        private static Assembly FindAssembly(string name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(assembly.GetName().Name, name, StringComparison.OrdinalIgnoreCase)) return assembly;
            }
            try
            {
                return Assembly.Load(new AssemblyName(name));
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>The types of the presentation namespace: the stand-in's System.Windows namespaces.</summary>
        private static Type PresentationType(string name)
        {
            if (presentationTypes == null)
            {
                var types = new Dictionary<string, Type>();
                foreach (var type in typeof(XamlLoader).Assembly.GetTypes()
                    .Where(t => t.IsPublic && t.Namespace != null && (t.Namespace == "System.Windows" || t.Namespace.StartsWith("System.Windows.")))
                    .OrderBy(t => t.Namespace, StringComparer.Ordinal))
                {
                    if (!types.ContainsKey(type.Name)) types.Add(type.Name, type);
                }
                presentationTypes = types;
            }
            Type found;
            return presentationTypes.TryGetValue(name, out found) ? found : null;
        }

        /// <summary>One file being built into its component.</summary>
        private sealed class Builder
        {
            private readonly object component;
            private readonly Assembly assembly;
            private readonly Dictionary<string, object> nameScope;
            // The objects being built, innermost last: {StaticResource} looks in their resources.
            private readonly List<object> building = new List<object>();

            internal Builder(object component, Assembly assembly)
            {
                this.component = component;
                this.assembly = assembly;
                var root = component as FrameworkElement;
                if (root != null) nameScope = root.NameScope ?? (root.NameScope = new Dictionary<string, object>());
                else nameScope = new Dictionary<string, object>();
            }

            internal void BuildRoot(XElement element)
            {
                var type = ResolveType(element.Name);
                if (!type.IsInstanceOfType(component))
                    throw new InvalidOperationException("The component is not a " + type.Name + ".");
                Populate(component, element);
            }

            private object Create(XElement element)
            {
                var type = ResolveType(element.Name);
                var instance = Activator.CreateInstance(type);
                var storyboard = instance as Storyboard;
                if (storyboard != null) storyboard.NameScopeOwner = component as FrameworkElement;
                Populate(instance, element);
                return instance;
            }

            /// <summary>Attributes first, then the children: property elements and content.</summary>
            private void Populate(object instance, XElement element)
            {
                building.Add(instance);
                foreach (var attribute in element.Attributes())
                {
                    if (!attribute.IsNamespaceDeclaration) SetAttribute(instance, attribute);
                }
                foreach (var child in element.Elements())
                {
                    int dot = child.Name.LocalName.IndexOf('.');
                    if (dot >= 0) SetPropertyElement(instance, child.Name.LocalName.Substring(dot + 1), child);
                    else AddContent(instance, Create(child));
                }
                building.RemoveAt(building.Count - 1);
            }

            private void SetAttribute(object instance, XAttribute attribute)
            {
                var name = attribute.Name.LocalName;
                if (attribute.Name.NamespaceName == XamlNamespace)
                {
                    if (name == "Name")
                    {
                        nameScope.Add(attribute.Value, instance);
                        var element = instance as FrameworkElement;
                        if (element != null) element.Name = attribute.Value;
                    }
                    return;
                }
                int dot = name.IndexOf('.');
                if (dot >= 0)
                {
                    SetAttached(instance, attribute, name.Substring(0, dot), name.Substring(dot + 1));
                    return;
                }
                var type = instance.GetType();
                var eventInfo = type.GetEvent(name, BindingFlags.Public | BindingFlags.Instance);
                if (eventInfo != null)
                {
                    HookEvent(instance, eventInfo, attribute.Value);
                    return;
                }
                var property = FindProperty(type, name);
                if (property == null) throw new InvalidOperationException(type.Name + " has no property " + name + ".");
                var text = attribute.Value.Trim();
                if (text.StartsWith("{Binding", StringComparison.Ordinal))
                {
                    var target = instance as FrameworkElement;
                    var dp = DependencyProperty.Find(type, name);
                    if (target == null || dp == null) throw new InvalidOperationException(type.Name + "." + name + " cannot be bound.");
                    target.SetBinding(dp, ParseBinding(text));
                    return;
                }
                property.SetValue(instance, Value(attribute.Value, property.PropertyType), null);
            }

            /// <summary>An attached property (Canvas.Left, Storyboard.TargetName): the owner's static setter.</summary>
            private void SetAttached(object instance, XAttribute attribute, string ownerName, string propertyName)
            {
                var ns = attribute.Name.Namespace == XNamespace.None ? attribute.Parent.GetDefaultNamespace() : attribute.Name.Namespace;
                var owner = ResolveType(ns + ownerName);
                var setter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == "Set" + propertyName && m.GetParameters().Length == 2
                        && m.GetParameters()[0].ParameterType.IsInstanceOfType(instance));
                if (setter == null) throw new InvalidOperationException(ownerName + "." + propertyName + " cannot be set on " + instance.GetType().Name + ".");
                setter.Invoke(null, new[] { instance, Value(attribute.Value, setter.GetParameters()[1].ParameterType) });
            }

            /// <summary>Hooks the component's method of that name (private ones too) to the event.</summary>
            private void HookEvent(object instance, EventInfo eventInfo, string methodName)
            {
                MethodInfo method = null;
                for (var type = component.GetType(); type != null && method == null; type = type.BaseType)
                {
                    method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                }
                if (method == null) throw new InvalidOperationException(component.GetType().Name + " has no method " + methodName + ".");
                eventInfo.AddEventHandler(instance, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, method));
            }

            /// <summary>&lt;Owner.Property&gt;: resources are added by key, a collection gets the
            /// children, anything else is set to the single child.</summary>
            private void SetPropertyElement(object instance, string propertyName, XElement element)
            {
                var property = FindProperty(instance.GetType(), propertyName);
                if (property == null) throw new InvalidOperationException(instance.GetType().Name + " has no property " + propertyName + ".");
                var current = property.GetValue(instance, null);
                var resources = current as ResourceDictionary;
                var list = current as IList;
                foreach (var child in element.Elements())
                {
                    var value = Create(child);
                    if (resources != null)
                    {
                        var key = (string)child.Attribute(XName.Get("Key", XamlNamespace)) ?? (string)child.Attribute(XName.Get("Name", XamlNamespace));
                        resources.Add(key, value);
                    }
                    else if (list != null && !property.PropertyType.IsInstanceOfType(value)) list.Add(value);
                    else property.SetValue(instance, value, null);
                }
            }

            private static void AddContent(object parent, object child)
            {
                var name = ContentPropertyName(parent.GetType());
                var property = name == null ? null : FindProperty(parent.GetType(), name);
                if (property == null) throw new InvalidOperationException(parent.GetType().Name + " takes no content.");
                var list = property.GetValue(parent, null) as IList;
                if (list != null && !property.PropertyType.IsInstanceOfType(child)) list.Add(child);
                else property.SetValue(parent, child, null);
            }

            private static string ContentPropertyName(Type type)
            {
                var attribute = (ContentPropertyAttribute)Attribute.GetCustomAttribute(type, typeof(ContentPropertyAttribute), true);
                if (attribute != null) return attribute.Name;
                if (typeof(Panel).IsAssignableFrom(type)) return "Children";
                if (typeof(UserControl).IsAssignableFrom(type) || typeof(ContentControl).IsAssignableFrom(type)) return "Content";
                if (typeof(Border).IsAssignableFrom(type)) return "Child";
                if (typeof(Storyboard).IsAssignableFrom(type)) return "Children";
                if (typeof(DoubleAnimationUsingKeyFrames).IsAssignableFrom(type)) return "KeyFrames";
                return null;
            }

            /// <summary>The most derived public property of that name (a derived class may hide one).</summary>
            private static PropertyInfo FindProperty(Type type, string name)
            {
                for (; type != null; type = type.BaseType)
                {
                    var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (property != null) return property;
                }
                return null;
            }

            private Type ResolveType(XName name)
            {
                Type type = null;
                var ns = name.NamespaceName;
                if (ns == PresentationNamespace)
                {
                    type = PresentationType(name.LocalName);
                }
                else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
                {
                    var parts = ns.Substring("clr-namespace:".Length).Split(';');
                    var fullName = parts[0].Trim() + "." + name.LocalName;
                    Assembly named = null;
                    foreach (var part in parts.Skip(1))
                    {
                        var pair = part.Split('=');
                        if (pair.Length == 2 && pair[0].Trim() == "assembly") named = FindAssembly(pair[1].Trim());
                    }
                    type = (named ?? assembly).GetType(fullName);
                    // The phone's own assemblies are the stand-in here.
                    if (type == null) type = typeof(XamlLoader).Assembly.GetType(fullName);
                }
                if (type == null) throw new InvalidOperationException("The XAML type " + name + " is unknown.");
                return type;
            }

            /// <summary>{Binding Path}, {Binding Path=P, Mode=M}.</summary>
            private static Binding ParseBinding(string text)
            {
                // Only Path and Mode are understood, and any other part throws, whereas
                // Silverlight's binding syntax also takes Converter, ConverterParameter,
                // ElementName, Source and more.
                var binding = new Binding();
                var body = text.Substring("{Binding".Length).TrimEnd('}').Trim();
                foreach (var part in body.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var pair = part.Split('=');
                    var key = pair.Length == 2 ? pair[0].Trim() : "Path";
                    var value = pair[pair.Length - 1].Trim();
                    if (key == "Path") binding.Path = new PropertyPath(value);
                    else if (key == "Mode") binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), value, true);
                    else throw new InvalidOperationException("Unsupported binding part " + key + ".");
                }
                return binding;
            }

            /// <summary>An attribute's text as the property's type, or the resource it names.</summary>
            private object Value(string text, Type type)
            {
                var trimmed = text.Trim();
                // Only {StaticResource} is evaluated here. Other markup extensions such as
                // {x:Null} or {TemplateBinding} reach Convert as literal text, which either fails
                // or sets the raw string, whereas Silverlight evaluates them.
                if (trimmed.StartsWith("{StaticResource", StringComparison.Ordinal))
                    return FindResource(trimmed.Substring("{StaticResource".Length).TrimEnd('}').Trim());
                return Convert(text, type);
            }

            /// <summary>In the resources of the objects being built, then the component's tree and
            /// the application.</summary>
            private object FindResource(string key)
            {
                for (int i = building.Count - 1; i >= 0; i--)
                {
                    var element = building[i] as FrameworkElement;
                    if (element != null && element.Resources.Contains(key)) return element.Resources[key];
                }
                var root = component as FrameworkElement;
                var found = root != null ? root.FindResource(key) : null;
                if (found == null && Application.Current != null) found = Application.Current.Resources[key];
                if (found != null) return found;
                throw new InvalidOperationException("Cannot find a resource with the key " + key + ".");
            }

            private static object Convert(string text, Type type)
            {
                var underlying = Nullable.GetUnderlyingType(type);
                if (underlying != null) type = underlying;
                var culture = CultureInfo.InvariantCulture;
                if (type == typeof(string) || type == typeof(object)) return text;
                if (type.IsEnum) return Enum.Parse(type, text.Trim(), true);
                if (type == typeof(double))
                    return text.Trim() == "Auto" ? double.NaN : double.Parse(text, NumberStyles.Float, culture);
                if (type == typeof(bool)) return bool.Parse(text.Trim());
                if (type == typeof(Thickness))
                {
                    var sides = text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => double.Parse(s, NumberStyles.Float, culture)).ToArray();
                    if (sides.Length == 1) return new Thickness(sides[0]);
                    if (sides.Length == 2) return new Thickness(sides[0], sides[1], sides[0], sides[1]);
                    return new Thickness(sides[0], sides[1], sides[2], sides[3]);
                }
                if (type == typeof(Color)) return ParseColor(text);
                if (type.IsAssignableFrom(typeof(SolidColorBrush))) return new SolidColorBrush(ParseColor(text));
                if (type == typeof(TimeSpan)) return TimeSpan.Parse(text, culture);
                // A Duration here accepts only time-span text, whereas Silverlight also accepts
                // Automatic and Forever.
                if (type == typeof(Duration)) return new Duration(TimeSpan.Parse(text, culture));
                if (type == typeof(KeyTime)) return KeyTime.FromTimeSpan(TimeSpan.Parse(text, culture));
                if (type == typeof(RepeatBehavior))
                {
                    // Only Forever is accepted, whereas Silverlight also parses counts such as 3x
                    // and time spans such as 0:0:5.
                    if (text.Trim() == "Forever") return RepeatBehavior.Forever;
                    throw new InvalidOperationException("Unsupported RepeatBehavior " + text + ".");
                }
                if (type == typeof(PropertyPath)) return new PropertyPath(text.Trim());
                if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
                // Any other type goes to Convert.ChangeType, which needs IConvertible support.
                // Silverlight instead converts text such as "10,20" for a Point or path markup for
                // a geometry through per-type converters.
                return System.Convert.ChangeType(text, type, culture);
            }

            /// <summary>#AARRGGBB, #RRGGBB or a colour name (Black, White, Transparent...).</summary>
            private static Color ParseColor(string text)
            {
                text = text.Trim();
                if (text.StartsWith("#", StringComparison.Ordinal))
                {
                    var hex = text.Substring(1);
                    if (hex.Length == 6) hex = "FF" + hex;
                    if (hex.Length != 8) throw new FormatException("Bad colour " + text + ".");
                    var argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
                }
                // System.Drawing's known colours also include system colour names such as Control
                // or WindowText, which are not among Silverlight's XAML colour names.
                var named = System.Drawing.Color.FromName(text);
                if (!named.IsKnownColor) throw new FormatException("Unknown colour " + text + ".");
                return Color.FromArgb(named.A, named.R, named.G, named.B);
            }
        }
    }
}

namespace System.Windows.Markup
{
    /// <summary>Names the property that a XAML element's children are added to.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }
}
