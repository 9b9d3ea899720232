/*
 * An ITextContent with no members; only its type tells it apart.
 */
namespace CyveNor.WindowsPhone.Controls
{
    class LineBreakText : ITextContent
    {
    }
}
