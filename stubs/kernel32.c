/*
 * Stand-in for kernel32.dll's GlobalFree, which HdibMethods.ApplyTo calls to free a duplicate DIB.
 * Off Windows, Marshal.AllocHGlobal allocates with malloc, so the block is released with free.
 * Built as libkernel32.dll.so, the name .NET looks for beside the app.
 */
#include <stdlib.h>

void *GlobalFree(void *block)
{
    free(block);
    return NULL;
}
