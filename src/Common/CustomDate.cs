using System;

namespace Sellerix.Common
{
    public static class CustomDate
    {
        /// <summary>
        /// The current time in whole seconds since 1970-01-01 UTC.
        /// </summary>
        public static int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
