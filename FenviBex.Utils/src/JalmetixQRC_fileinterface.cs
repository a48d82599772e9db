/*
 * Typed flag enums for the Win32 CreateFile access, share-mode and creation-disposition constants.
 */
using System;

namespace FenviBex.Utils
{
    [Flags]
    public enum FileDesiredAccess : uint
    {
        GENERIC_READ = 0x80000000,
        GENERIC_WRITE = 0x40000000,
        GENERIC_EXECUTE = 0x20000000,
        GENERIC_ALL = 0x10000000
    }
    [Flags]
    public enum FileShareMode : uint
    {
        Zero = 0x00000000,
        FILE_SHARE_READ = 0x00000001,
        FILE_SHARE_WRITE = 0x00000002,
        FILE_SHARE_DELETE = 0x00000004
    }
    /// <summary>
    /// FCD
    /// </summary>
    [Flags]
    public enum FileCreationDisposition : uint
    {
        /// <summary>
        /// Pass exactly one of these: the values are sequential, so CREATE_NEW | CREATE_ALWAYS
        /// gives 3, which is OPEN_EXISTING.
        /// </summary>
        CREATE_NEW = 1,
        CREATE_ALWAYS = 2,
        OPEN_EXISTING = 3,
        OPEN_ALWAYS = 4,
        TRUNCATE_EXISTING = 5
    }
}
