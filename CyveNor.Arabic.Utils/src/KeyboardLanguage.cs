/*
 * Language a character belongs to, as chosen by Character.CharLanguage.
 */
namespace CyveNor.Arabic.Utils
{
    public enum KeyboardLanguage
    {
        Arabic,
        English
    }
}
