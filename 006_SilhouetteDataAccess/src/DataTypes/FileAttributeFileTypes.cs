/*
 * A flags enum, so file types combine; for example, Image | Pdf is 6.
 */
using System;

namespace Silhouette.DataAccess.DataTypes
{
    [Flags]
    public enum FileAttributeFileTypes
    {
        Audio = 1,
        Image = 2,
        Pdf = 4,
        Video = 8
    }
}
