// Stand-in for the Android keyboard plugin's manager (global AndroidKeyboardManager): installs the keyboard object.
public static class AndroidKeyboardManager
{
    public static void Install()
    {
        if (AndroidKeyboard.TouchScreenKeyboard.instance == null)
            AndroidKeyboard.TouchScreenKeyboard.instance = new AndroidKeyboard.TouchScreenKeyboard();
    }

    public static void EnableLogging(bool enable) { }
}
