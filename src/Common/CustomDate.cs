/*
 * Gives the current UTC time as whole Unix seconds, cast to int.
 */
using System;

namespace Sellerix.Common
{
    public static class CustomDate
    {
        public static int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
