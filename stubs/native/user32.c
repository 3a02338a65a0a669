/* Stand-in for user32.dll's DestroyIcon. Under Mono, Bitmap.GetHicon hands out a libgdiplus image
   and Icon.FromHandle keeps its own copy of it, so the handle is freed with libgdiplus's
   GdipDisposeImage (found in the already loaded libgdiplus). Returns TRUE like the Windows call. */
#include <dlfcn.h>
#include <stddef.h>

int DestroyIcon(void *hIcon)
{
    static int (*dispose)(void *);
    static int szukano;
    if (!szukano) {
        void *h = dlopen("libgdiplus.so.0", RTLD_NOW | RTLD_NOLOAD);
        if (h)
            dispose = (int (*)(void *))dlsym(h, "GdipDisposeImage");
        szukano = 1;
    }
    if (dispose && hIcon)
        dispose(hIcon);
    return 1;
}
