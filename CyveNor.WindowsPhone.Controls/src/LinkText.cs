/*
 * A RawText that also carries a link URL.
 */
namespace CyveNor.WindowsPhone.Controls
{
    class LinkText : RawText
    {
        public string LinkUrl { get; set; }
    }
}
