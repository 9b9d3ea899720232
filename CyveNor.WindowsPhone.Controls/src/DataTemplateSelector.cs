/*
 * A content control that sets ContentTemplate to whatever SelectTemplate returns each time its
 * content changes; the default SelectTemplate returns null, so subclasses override it.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveNor.WindowsPhone.Controls
{
    public abstract class DataTemplateSelector : ContentControl
    {
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            base.ContentTemplate = SelectTemplate(newContent, this);
        }

        public virtual DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return null;
        }
    }
}
