namespace CyveNor.WindowsPhone.Controls
{
    /// <summary>
    /// A part that shows plain text.
    /// </summary>
    class RawText : ITextContent
    {
        public string Text { get; set; }
    }
}
