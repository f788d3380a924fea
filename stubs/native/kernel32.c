/* Stand-in for the host OS's kernel32.dll power-request calls (PowerCreateRequest,
   PowerSetRequest, PowerClearRequest) used by PowerManagement.cs. There is no Windows power
   manager here: requests are counted per handle so a set and its clear can be matched. */
#include <stdint.h>
#include <stdlib.h>

typedef struct { int set[8]; } request_t;

void *PowerCreateRequest(void *context)
{
    (void)context;
    return calloc(1, sizeof(request_t));
}

int PowerSetRequest(void *handle, int type)
{
    if (handle == NULL || type < 0 || type >= 8) return 0;
    ((request_t *)handle)->set[type]++;
    return 1;
}

int PowerClearRequest(void *handle, int type)
{
    if (handle == NULL || type < 0 || type >= 8 || ((request_t *)handle)->set[type] == 0) return 0;
    ((request_t *)handle)->set[type]--;
    return 1;
}
