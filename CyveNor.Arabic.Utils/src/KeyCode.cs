/*
 * Language tags stored in Character.Lang, plus a CONTROL value.
 */
using System.Windows.Markup;
using System.Windows;
using System.IO.IsolatedStorage;

namespace CyveNor.Arabic.Utils
{
    public enum KeyCode
    {
        AR,
        EN,
        CONTROL
    }
}
