/*
 * Stand-in for user32.dll, of which the Live Link window calls only DestroyIcon. Under mono an
 * icon handle made by Bitmap.GetHicon is an image of libgdiplus, so destroying it disposes that image.
 */
#include <dlfcn.h>

__attribute__((visibility("default"))) int DestroyIcon(void *icon)
{
    void *gdiplus = dlopen("libgdiplus.so.0", RTLD_LAZY);
    int (*dispose)(void *) = gdiplus ? (int (*)(void *))dlsym(gdiplus, "GdipDisposeImage") : 0;
    int destroyed = dispose != 0 && dispose(icon) == 0;
    if (gdiplus)
    {
        dlclose(gdiplus);
    }
    return destroyed;
}
