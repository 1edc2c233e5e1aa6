/*
 * Stand-in for sg50Application.dll, the accounts program's native help entry: it writes the
 * help id it was asked for to standard error.
 */
#include <stdio.h>

__attribute__((visibility("default"))) void NativeOpenReadMore(int dialogId)
{
    fprintf(stderr, "NativeOpenReadMore %d\n", dialogId);
    fflush(stderr);
}
