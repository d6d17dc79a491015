// Stand-in for I2 Localization's generated I2.Loc.ScriptLocalization: one property per term the
// scripts read, each the term's translation in the current language.
namespace I2.Loc
{
    public static class ScriptLocalization
    {
        public static string Coins { get { return LocalizationManager.GetTranslation("Coins"); } }
        public static string DailyRewardLuckySpin { get { return LocalizationManager.GetTranslation("DailyRewardLuckySpin"); } }
        public static string ErrorAdUnavailable { get { return LocalizationManager.GetTranslation("ErrorAdUnavailable"); } }
        public static string ErrorNoSpace { get { return LocalizationManager.GetTranslation("ErrorNoSpace"); } }
        public static string NotificationInactiveDesc { get { return LocalizationManager.GetTranslation("NotificationInactiveDesc"); } }
        public static string NotificationInactiveTitle { get { return LocalizationManager.GetTranslation("NotificationInactiveTitle"); } }
        public static string NotificationOfflineLimitDesc { get { return LocalizationManager.GetTranslation("NotificationOfflineLimitDesc"); } }
        public static string NotificationOfflineLimitTitle { get { return LocalizationManager.GetTranslation("NotificationOfflineLimitTitle"); } }
        public static string Speed { get { return LocalizationManager.GetTranslation("Speed"); } }
    }
}
