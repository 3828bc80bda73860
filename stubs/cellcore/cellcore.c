/*
 * Stand-in for the Windows Mobile connection manager (cellcore.dll), which ConnectionManager
 * P/Invokes. A desktop is always online: establishing a connection succeeds with a non-zero
 * handle whose status is connected until it is released. Built as libcellcore.so, where Mono
 * looks for cellcore.dll.
 */
#include <stdint.h>
#include <string.h>

#define CONNMGR_STATUS_CONNECTED 0x10
#define CONNMGR_STATUS_DISCONNECTED 0x20
#define E_INVALIDARG ((int32_t)0x80070057)

static intptr_t live_handle;
static intptr_t next_handle = 1;

int32_t ConnMgrEstablishConnectionSync(void *info, intptr_t *connection, uint32_t timeout,
                                       uint32_t *status)
{
    (void)info;
    (void)timeout;
    live_handle = next_handle++;
    *connection = live_handle;
    *status = CONNMGR_STATUS_CONNECTED;
    return 0;
}

int32_t ConnMgrConnectionStatus(intptr_t connection, uint32_t *status)
{
    *status = (connection != 0 && connection == live_handle) ? CONNMGR_STATUS_CONNECTED
                                                             : CONNMGR_STATUS_DISCONNECTED;
    return 0;
}

int32_t ConnMgrReleaseConnection(intptr_t connection, int32_t cache)
{
    (void)cache;
    if (connection == 0 || connection != live_handle)
        return E_INVALIDARG;
    live_handle = 0;
    return 0;
}

/* Every URL is reached through the same destination network, the one the caller passes in. */
int32_t ConnMgrMapURL(const uint16_t *url, void *guid, uint32_t *index)
{
    (void)url;
    (void)guid;
    if (index != NULL)
        *index = 0;
    return 0;
}
