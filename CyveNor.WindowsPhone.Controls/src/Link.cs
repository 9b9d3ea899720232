/*
 * Plain data that pairs a caption with a URL.
 */
namespace CyveNor.WindowsPhone.Controls
{
    public class Link
    {
        public string Caption { get; set; }
        public string Url { get; set; }
    }
}
