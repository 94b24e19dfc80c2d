/* Stand-in for Windows' user32 under Mono: only the two calls that SingleInstance makes. */
#include <string.h>

static char names[64][64];
static int count;

unsigned int RegisterWindowMessageW(const unsigned short *name)
{
    char key[64];
    int i;
    for (i = 0; i < 63 && name[i]; i++)
        key[i] = (char)name[i];
    key[i] = 0;
    for (i = 0; i < count; i++)
        if (strcmp(names[i], key) == 0)
            return 0xC000 + i;
    strcpy(names[count], key);
    return 0xC000 + count++;
}

int PostMessageW(void *hwnd, unsigned int msg, void *wparam, void *lparam)
{
    return 1;
}
