/*
 * Stand-in for the COM runtime calls of Windows' ole32.dll, built as libole32.so, where Mono finds
 * it for "ole32.dll". There is no running object table here, so no Visual Studio DTE can be found:
 * GetRunningObjectTable and CreateBindCtx fail; CoRegisterMessageFilter succeeds, with no earlier
 * filter.
 */
#include <stddef.h>
#include <stdint.h>

#define S_OK 0
#define E_FAIL ((int32_t)0x80004005)

int32_t CoRegisterMessageFilter(void *newFilter, void **oldFilter) {
    if (oldFilter != NULL)
        *oldFilter = NULL;
    return S_OK;
}

int32_t GetRunningObjectTable(uint32_t reserved, void **runningObjectTable) {
    *runningObjectTable = NULL;
    return E_FAIL;
}

int32_t CreateBindCtx(uint32_t reserved, void **bindContext) {
    *bindContext = NULL;
    return E_FAIL;
}
