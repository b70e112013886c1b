/*
 * Stand-in for the instrument's PAL system management (PalSysManagement.dll), built off Windows as
 * PalSysManagement.dll.so. It never reboots or shuts down this machine: each request is appended,
 * with its force flag, to pal/SysManagement.log in the current directory.
 */
#include <stdio.h>
#include <sys/stat.h>

typedef int BOOL;

static void LogRequest(const char *call, BOOL force)
{
    mkdir("pal", 0777);
    FILE *log = fopen("pal/SysManagement.log", "a");
    if (log != NULL)
    {
        fprintf(log, "%s force=%s\n", call, force ? "true" : "false");
        fclose(log);
    }
}

void RebootSystem(BOOL force)
{
    LogRequest("RebootSystem", force);
}

void ShutdownSystem(BOOL force)
{
    LogRequest("ShutdownSystem", force);
}
