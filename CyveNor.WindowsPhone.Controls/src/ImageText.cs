/*
 * A text content piece whose only data is an image URL.
 */
namespace CyveNor.WindowsPhone.Controls
{
    class ImageText : ITextContent
    {
        public string ImageUrl { get; set; }
    }
}
