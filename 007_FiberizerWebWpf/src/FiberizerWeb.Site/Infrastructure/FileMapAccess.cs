using System;

namespace FiberizerWeb.Infrastructure
{
    // kernel32's file mapping access rights (MapViewOfFile, OpenFileMapping).
    [Flags]
    internal enum FileMapAccess : uint
    {
        FileMapRead = 0x0004
    }

    // kernel32's page protection of a file mapping (CreateFileMapping).
    internal enum FileMapProtection : uint
    {
        PageReadonly = 0x02
    }
}
