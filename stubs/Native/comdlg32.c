/* Stand-in for comdlg32.dll's open-file dialog (GetOpenFileNameW), used by PhotoPicker.
   No one can pick a file here: the dialog answers with the file named in the environment variable
   LORVEVAN_PHOTO, and is cancelled when it is unset. */
#include <stdint.h>
#include <stdlib.h>

typedef struct {
    int32_t lStructSize;
    void *hwndOwner, *hInstance;
    const uint16_t *lpstrFilter;
    uint16_t *lpstrCustomFilter;
    int32_t nMaxCustFilter, nFilterIndex;
    uint16_t *lpstrFile;
    int32_t nMaxFile;
} OpenFileName;

#define FNERR_BUFFERTOOSMALL 0x3003
static int32_t lastError;

int32_t CommDlgExtendedError(void) { return lastError; }

/* Copies the UTF-8 path into the caller's UTF-16 buffer. */
int32_t GetOpenFileNameW(OpenFileName *dialog) {
    const unsigned char *path = (const unsigned char *)getenv("LORVEVAN_PHOTO");
    int32_t n = 0;
    lastError = 0;
    if (!path || !*path) return 0;
    while (*path) {
        uint32_t c = *path++;
        if (c >= 0xF0) { c = (c & 7) << 18; c |= (*path++ & 63) << 12; c |= (*path++ & 63) << 6; c |= *path++ & 63; }
        else if (c >= 0xE0) { c = (c & 15) << 12; c |= (*path++ & 63) << 6; c |= *path++ & 63; }
        else if (c >= 0xC0) { c = (c & 31) << 6; c |= *path++ & 63; }
        if (n + 3 > dialog->nMaxFile) { lastError = FNERR_BUFFERTOOSMALL; return 0; }
        if (c >= 0x10000) { c -= 0x10000; dialog->lpstrFile[n++] = (uint16_t)(0xD800 + (c >> 10)); c = 0xDC00 + (c & 0x3FF); }
        dialog->lpstrFile[n++] = (uint16_t)c;
    }
    dialog->lpstrFile[n] = 0;
    return 1;
}
