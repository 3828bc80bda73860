/*
 * Stand-in for the CloseHandle of Windows Mobile's coredll.dll, which ConnectionManager
 * P/Invokes after releasing a connection. Built as libcoredll.so, where Mono looks for coredll.dll.
 */
#include <stdint.h>

int32_t CloseHandle(intptr_t handle)
{
    return handle != 0;
}
