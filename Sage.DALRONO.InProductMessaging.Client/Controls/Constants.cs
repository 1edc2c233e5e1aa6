/*
 * Holds Windows visual-style codes for theme lookups: two colour properties, the list-view item
 * part, and five item states.
 */
namespace Sage.DALRONO.InProductMessaging.Client.Controls
{
    static class Constants
    {
        // Part property
        public const int TMT_BORDERCOLOR = 3801;
        public const int TMT_FILLCOLOR = 3802;

        // list view part parameters
        public const int LVP_ITEM = 1;

        /// <summary>
        /// These item states apply to LVP_ITEM and are numbered from 1.
        /// </summary>
        public const int LIS_NORMAL = 1;
        public const int LIS_HOT = 2;
        public const int LIS_SELECTED = 3;
        public const int LIS_DISABLED = 4;
        public const int LIS_SELECTEDNOFOCUS = 5;
    }
}
