/*
 * Stand-in for the Windows user32 call SignInvoice makes (NativeMethods.RegisterWindowMessage),
 * built with gcc into libuser32.so beside SignInvoice.exe for Mono.
 * The same message name, in any case, gives the same id in 0xC000-0xFFFF in every process.
 */
#include <ctype.h>

int RegisterWindowMessage(const char *name)
{
    unsigned int hash = 2166136261u;
    for (; name && *name; name++)
    {
        hash ^= (unsigned char)tolower((unsigned char)*name);
        hash *= 16777619u;
    }
    return 0xC000 + (int)(hash % 0x4000);
}
