using System.Globalization;
using System.Resources;
using log4net;

namespace time.track.utils
{
    public static partial class Shared
    {
        public static readonly ILog Log = LogManager.GetLogger("time.track");

        private static readonly ResourceManager Resources = new ResourceManager("Data.src.utils.Resources.Shared", typeof(Shared).Assembly);

        // The text of a resource in one of the languages PT, EN, FR, ES.
        public static string Rm_GetString(string key, string language)
        {
            string culture = language switch { "EN" => "en", "FR" => "fr", "ES" => "es", _ => "pt" };
            return Resources.GetString(key, CultureInfo.GetCultureInfo(culture));
        }
    }
}
