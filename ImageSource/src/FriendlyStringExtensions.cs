/*
 * Turns property and element IDs into display text by building resource keys from their enum names
 * and looking them up in localized resources.
 */
using System;
using System.Text;

namespace ImageSource
{
    public static class PropertyIDExtensions
    {
        public static string ToFriendlyString(this PropertyID id)
        {
            // The resource manager is assigned again on every call before lookup.
            Util.LocalizationManager.Resource = Localization.ResourceManager;
            string retVal = Util.LocalizationManager.GetString("PropertyID_" + id.ToString());

            if (string.IsNullOrEmpty(retVal) == false)
                return retVal;
            
            // Falls back to the enum name when no localized text exists.
            return id.ToString();
        }
    }

    public static class PropertyElementIDExtensions
    {
        public static string ToFriendlyString(this PropertyElementID id)
        {
            Util.LocalizationManager.Resource = Localization.ResourceManager;
            // Dashes and spaces become underscores to form the key, so a name "A-B C" is looked up
            // as PropertyElementID_A_B_C.
            var idStr = id.ToString().Replace('-', '_');
            idStr = idStr.Replace(' ', '_');
            string retVal = Util.LocalizationManager.GetString("PropertyElementID_" + idStr);

            if (string.IsNullOrEmpty(retVal) == false)
                return retVal;

            // Unlike PropertyID, an element with no localized text yields an empty string, not its
            // name.
            return string.Empty;
        }
    }
}
