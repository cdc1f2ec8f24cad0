namespace ASCOM.GALDANIA
{
    // The settings that the driver and its windows share.
    public static class Common
    {
        public static byte C_Gain;
        public static byte C_Offset;
        public static byte C_ReadoutSpeed;

        // Set by the fast-setting window; the next CCDTemperature read saves the settings to the profile.
        public static bool FastSettingChanged = false;
    }
}
