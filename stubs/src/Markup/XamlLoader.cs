// Stand-in for the Windows Phone 7 host (Silverlight): the run-time XAML loader behind
// Application.LoadComponent.
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal static class XamlLoader
    {
        internal static void Load(object component, Uri resourceLocator)
        {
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
