/* Stand-in for the three Windows loader calls that ADSConfig takes from kernel32.dll
 * (LoadLibrary, GetProcAddress, FreeLibrary), over dlopen, dlsym and dlclose. Mono maps
 * kernel32.dll to this file (kernel32.so) through the dllmap in ADSConfig.exe.config.
 * The program keeps a handle in an int, so a handle here is a small index into a table. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <limits.h>
#include <stdio.h>
#include <string.h>

#define MAX_HANDLES 64

static void *libraries[MAX_HANDLES + 1]; /* handle h is libraries[h]; 0 is never a handle */

/* Looks beside this file (the program's folder) first, then where dlopen searches. */
static void *open_library(const char *name)
{
    Dl_info self;
    char path[PATH_MAX];
    if (dladdr((void *)open_library, &self) && self.dli_fname && strrchr(self.dli_fname, '/')) {
        int folder = (int)(strrchr(self.dli_fname, '/') - self.dli_fname);
        snprintf(path, sizeof path, "%.*s/%s", folder, self.dli_fname, name);
        void *library = dlopen(path, RTLD_NOW);
        if (library)
            return library;
    }
    return dlopen(name, RTLD_NOW);
}

int LoadLibrary(const char *name)
{
    void *library = open_library(name);
    if (!library)
        return 0;
    for (int handle = 1; handle <= MAX_HANDLES; handle++) {
        if (!libraries[handle]) {
            libraries[handle] = library;
            return handle;
        }
    }
    dlclose(library);
    return 0;
}

/* A decorated name, _Name@N, is looked up as Name when it isn't found as it is. */
void *GetProcAddress(int handle, const char *name)
{
    if (handle < 1 || handle > MAX_HANDLES || !libraries[handle])
        return NULL;
    void *export = dlsym(libraries[handle], name);
    const char *at = strchr(name, '@');
    if (!export && name[0] == '_' && at) {
        char plain[256];
        snprintf(plain, sizeof plain, "%.*s", (int)(at - name - 1), name + 1);
        export = dlsym(libraries[handle], plain);
    }
    return export;
}

int FreeLibrary(int handle)
{
    if (handle < 1 || handle > MAX_HANDLES || !libraries[handle])
        return 0;
    dlclose(libraries[handle]);
    libraries[handle] = NULL;
    return 1;
}
