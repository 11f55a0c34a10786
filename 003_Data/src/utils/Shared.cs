using log4net;

namespace time.track.utils
{
    public static partial class Shared
    {
        public static readonly ILog Log = LogManager.GetLogger("time.track");
    }
}
