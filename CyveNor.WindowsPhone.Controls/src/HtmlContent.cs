/*
 * Holds the list of ITextContent pieces that make up one content.
 */
using System.Collections.Generic;
namespace CyveNor.WindowsPhone.Controls
{
    class HtmlContent
    {
        public List<ITextContent> TextContent { get; set; }
    }
}
