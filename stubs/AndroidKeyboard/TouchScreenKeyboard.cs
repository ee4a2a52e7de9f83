// Stand-in for the Android keyboard plugin (AndroidKeyboard): no device keyboard here, so it is never shown.
namespace AndroidKeyboard
{
    public enum InputAdjustType
    {
        SOFT_INPUT_ADJUST_PAN,
        SOFT_INPUT_ADJUST_RESIZE,
    }

    /// <summary>Options the next keyboard would open with.</summary>
    public static class AdditionalOptions
    {
        public static bool fullScreen = true;
        public static bool noSuggestions;
        public static InputAdjustType softInputMode = InputAdjustType.SOFT_INPUT_ADJUST_PAN;
    }

    /// <summary>The plugin's keyboard; made by AndroidKeyboardManager.Install and never active without a device.</summary>
    public class TouchScreenKeyboard
    {
        public static TouchScreenKeyboard instance { get; internal set; }

        public bool active { get; set; }
    }
}
