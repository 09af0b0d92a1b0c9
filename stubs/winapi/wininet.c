/*
 * Stand-in for the Windows wininet call SignInvoice makes (NativeMethods.InternetGetConnectedState),
 * built with gcc into libwininet.so beside SignInvoice.exe for Mono.
 * Connected, with the LAN flag, when a network interface other than loopback is up.
 */
#include <ifaddrs.h>
#include <net/if.h>

#define INTERNET_CONNECTION_LAN 0x02

int InternetGetConnectedState(int *description, int reserved)
{
    struct ifaddrs *list, *item;
    int connected = 0;
    (void)reserved;
    if (getifaddrs(&list) == 0)
    {
        for (item = list; item; item = item->ifa_next)
        {
            if ((item->ifa_flags & IFF_UP) && !(item->ifa_flags & IFF_LOOPBACK))
                connected = 1;
        }
        freeifaddrs(list);
    }
    *description = connected ? INTERNET_CONNECTION_LAN : 0;
    return connected;
}
