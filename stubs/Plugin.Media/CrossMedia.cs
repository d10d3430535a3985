// Stands for the Plugin.Media library's static entry point.
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        /// <summary>The phone's camera; set by the host.</summary>
        public static IMedia Current { get; set; }
    }
}
