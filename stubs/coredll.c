/* Stand-in for the phone's coredll.dll: LoadLibrary and FreeLibrary only.
   A library name such as "mapirule.dll" loads the stand-in libmapirule.so that lies beside this one. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

void *LoadLibrary(const char *name)
{
    Dl_info self;
    char path[4096];
    const char *dot = strrchr(name, '.');
    int length = dot ? (int)(dot - name) : (int)strlen(name);
    int folder;
    if (!dladdr((void *)LoadLibrary, &self) || !self.dli_fname)
        return NULL;
    folder = (int)(strrchr(self.dli_fname, '/') ? strrchr(self.dli_fname, '/') - self.dli_fname + 1 : 0);
    snprintf(path, sizeof path, "%.*slib%.*s.so", folder, self.dli_fname, length, name);
    return dlopen(path, RTLD_NOW);
}

int FreeLibrary(void *module)
{
    return module && dlclose(module) == 0;
}
