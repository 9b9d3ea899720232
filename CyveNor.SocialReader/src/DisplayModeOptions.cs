/*
 * Display modes for lists; None is the default zero value.
 */
namespace CyveNor.SocialReader
{
    public enum DisplayModeOptions
    {
        None,
        List,
        Panorama,
    }
}
