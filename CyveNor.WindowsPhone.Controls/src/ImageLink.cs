/*
 * A text content piece carrying display text, an image URL and a link URL.
 */
namespace CyveNor.WindowsPhone.Controls
{
    class ImageLink : ITextContent
    {
        public string Text { get; set; }
        public string ImageUrl { get; set; }
        public string LinkUrl { get; set; }
    }
}
