/*
 * Kinds of media attached to an activity; None means unrecognized.
 */
namespace CyveNor.SocialReader
{
    public enum EnclosureOptions
    {
        None,
        Image,
        Video,
        Link,
    }
}
