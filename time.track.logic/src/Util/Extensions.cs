using System;

namespace time.track.logic.Util
{
    public static class Extensions
    {
        public static DateTime GetDateTime(this object value, bool ignoreSeconds)
        {
            return SharedUtils.GetDateTime(value, ignoreSeconds);
        }

        public static bool IsEntryMovement(this string movementType)
        {
            return SharedUtils.IsEntryMovement(movementType);
        }

        public static bool IsExitMovement(this string movementType)
        {
            return SharedUtils.IsExitMovement(movementType);
        }
    }
}
