namespace CyveNor.WindowsPhone.Controls
{
    /// <summary>
    /// One part of rich text; the kind of part is told by its class.
    /// </summary>
    interface ITextContent
    {
    }
}
