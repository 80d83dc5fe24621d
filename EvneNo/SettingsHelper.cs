/*
 * Runs ApplicationSettingsBase.Upgrade once for settings flagged NeedsUpgrade, then clears the
 * flag and saves so later runs skip the upgrade; returns whether an upgrade happened.
 */
using System;
using System.Configuration;

namespace EvneNo
{
    public static class SettingsHelper
    {
        public static bool TryUpgrade<T>(this T settings)
            where T : ApplicationSettingsBase, IUpgradeableSettings
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (settings.NeedsUpgrade)
            {
                settings.Upgrade();
                // The flag is set after Upgrade so the saved value is false whatever Upgrade
                // loaded.
                settings.NeedsUpgrade = false;
                settings.Save();
                return true;
            }

            return false;
        }
    }
}
