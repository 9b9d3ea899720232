/*
 * Text direction values: left-to-right or right-to-left.
 */
namespace CyveNor.Arabic.Utils
{
    public enum FlowDirection
    {
        LeftToRight,
        RightToLeft
    }
}
