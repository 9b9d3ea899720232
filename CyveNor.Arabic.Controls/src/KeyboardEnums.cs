/*
 * Enumerations for keyboard language, key kinds, foreground colour and the four key layouts.
 */
namespace CyveNor.Arabic.Controls {

    public enum KeyboardLanguage {
        Arabic,
        English
    }

    enum ForegroundColors {
        White,
        Black
    }

    public enum KeyCode {
        AR,
        EN,
        CONTROL
    }

    enum LayoutId {
        Small,
        Capital,
        Symbols1,
        Symbols2
    }
}
