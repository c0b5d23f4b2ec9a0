// Stand-in for Microsoft.Owin.Infrastructure.SystemClock (package Microsoft.Owin).
using System;

namespace Microsoft.Owin.Infrastructure
{
    public class SystemClock
    {
        /// <summary>Current UTC time to whole seconds, the precision tokens carry.</summary>
        public DateTimeOffset UtcNow
        {
            get
            {
                var now = DateTimeOffset.UtcNow;
                return new DateTimeOffset(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, TimeSpan.Zero);
            }
        }
    }
}
