/* Stand-in for Windows itself, for running WelmeTor off Windows: the few functions of shell32, user32
   and advapi32 that WelmeTor and the stand-in System.ServiceProcess call. Built into libshell32.so,
   libuser32.so and libadvapi32.so. Strings are UTF-16, as Windows' W functions take them. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef uint16_t wchar16;

enum {
    ERROR_SERVICE_ALREADY_RUNNING = 1056,
    ERROR_SERVICE_DOES_NOT_EXIST = 1060,
    ERROR_SERVICE_NOT_ACTIVE = 1062,
    ERROR_SERVICE_EXISTS = 1073,
    SERVICE_STOPPED = 1,
    SERVICE_RUNNING = 4,
    MAX_SERVICES = 64,
    NAME_LENGTH = 256
};

/* shell32: every special folder is a folder of its own under ~/.windows, made when first asked for. */
int SHGetFolderPathW(void *owner, int csidl, void *token, unsigned flags, wchar16 *path) {
    char folder[260];
    const char *home = getenv("HOME");
    int i;
    snprintf(folder, sizeof folder, "%s/.windows", home ? home : "/tmp");
    mkdir(folder, 0755);
    snprintf(folder + strlen(folder), sizeof folder - strlen(folder), "/csidl%02x", csidl & 0xff);
    mkdir(folder, 0755);
    for (i = 0; folder[i]; i++) {
        path[i] = (unsigned char)folder[i];
    }
    path[i] = 0;
    return 0;
}

/* user32: the desktop takes the wallpaper. */
static wchar16 wallpaper[NAME_LENGTH * 4];

int SystemParametersInfoW(unsigned action, unsigned param, const wchar16 *value, unsigned winIni) {
    int i;
    for (i = 0; value[i] && i < NAME_LENGTH * 4 - 1; i++) {
        wallpaper[i] = value[i];
    }
    wallpaper[i] = 0;
    return 1;
}

/* advapi32: a service control manager that keeps its services and their states in this process. */
struct service {
    wchar16 name[NAME_LENGTH];
    unsigned state;
};

static struct service services[MAX_SERVICES];
static int service_count;
static int manager;

static struct service *find_service(const wchar16 *name) {
    int i, c;
    for (i = 0; i < service_count; i++) {
        for (c = 0; services[i].name[c] == name[c] && name[c]; c++) {
        }
        if (services[i].name[c] == name[c]) {
            return &services[i];
        }
    }
    return NULL;
}

void *OpenSCManagerW(const wchar16 *machine, const wchar16 *database, unsigned access) {
    return &manager;
}

void *CreateServiceW(void *scm, const wchar16 *name, const wchar16 *display, unsigned access, unsigned type, unsigned start,
                     unsigned error_control, const wchar16 *path, const wchar16 *group, unsigned *tag,
                     const wchar16 *dependencies, const wchar16 *user, const wchar16 *password) {
    struct service *service;
    int c;
    if (find_service(name) || service_count == MAX_SERVICES) {
        errno = ERROR_SERVICE_EXISTS;
        return NULL;
    }
    service = &services[service_count++];
    for (c = 0; name[c] && c < NAME_LENGTH - 1; c++) {
        service->name[c] = name[c];
    }
    service->state = SERVICE_STOPPED;
    return service;
}

void *OpenServiceW(void *scm, const wchar16 *name, unsigned access) {
    struct service *service = find_service(name);
    if (!service) {
        errno = ERROR_SERVICE_DOES_NOT_EXIST;
    }
    return service;
}

int StartServiceW(struct service *service, unsigned argc, const wchar16 **argv) {
    if (service->state == SERVICE_RUNNING) {
        errno = ERROR_SERVICE_ALREADY_RUNNING;
        return 0;
    }
    service->state = SERVICE_RUNNING;
    return 1;
}

/* SERVICE_STATUS: service type, current state, then five fields left at zero. */
int QueryServiceStatus(struct service *service, unsigned *status) {
    memset(status, 0, 7 * sizeof *status);
    status[0] = 0x10;
    status[1] = service->state;
    return 1;
}

/* Only the stop control is asked for. */
int ControlService(struct service *service, unsigned control, unsigned *status) {
    if (service->state != SERVICE_RUNNING) {
        errno = ERROR_SERVICE_NOT_ACTIVE;
        return 0;
    }
    service->state = SERVICE_STOPPED;
    return QueryServiceStatus(service, status);
}

int CloseServiceHandle(void *handle) {
    return 1;
}
