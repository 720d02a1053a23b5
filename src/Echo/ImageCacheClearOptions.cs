using System;

namespace Echo
{
    /// <summary>
    /// Which loaded images of a type to drop, so they are read again from the cache.
    /// </summary>
    [Flags]
    public enum ImageCacheClearOptions
    {
        Files = 1,
        Thumbnails = 2,
    }
}
