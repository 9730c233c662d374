/* Stand-in for the two kernel32.dll calls of 014 DllLoader.cs on Linux (Mono maps kernel32.dll to this library for
   the Fiberizer assembly through Fiberizer.dll.config). LoadLibrary loads "...\Libs\X\x64\X.dll" as libX.so from
   that folder; SetDllDirectory has nothing to do: the stand-ins load no libraries of their own. */
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

void *LoadLibrary(const char *path)
{
    char file[4096], *name;
    snprintf(file, sizeof file, "%s", path ? path : "");
    for (char *c = file; *c; c++)
        if (*c == '\\') *c = '/';
    void *lib = dlopen(file, RTLD_NOW);
    if (lib || !(name = strrchr(file, '/')) || strlen(name) < 5 || strcmp(name + strlen(name) - 4, ".dll")) return lib;
    char so[sizeof file + 8];
    name[strlen(name) - 4] = 0;
    *name = 0;
    snprintf(so, sizeof so, "%s/lib%s.so", file, name + 1);
    return dlopen(so, RTLD_NOW);
}

int SetDllDirectory(const char *path) { return 1; }
