/*
 * Opens the preferences dialog modally, seeded with whatever Preferences.Load returns.
 */
namespace RatsNest
{
    internal static class RatsNestMenu
    {
        public static void ShowPreferencesDialog()
        {
            // Load or create default preferences
            var prefs = Preferences.Load();

            var dlg = new PreferencesDialog(prefs);
            dlg.ShowModal();
        }
    }
}
