/*
 * Stand-in for Windows' user32, for machines that have none: MessageBox prints its caption and
 * text on standard error and answers OK.
 */
#include <stdio.h>

int MessageBox(void *hwnd, const char *text, const char *caption, int options)
{
    (void)hwnd;
    (void)options;
    fprintf(stderr, "%s: %s\n", caption ? caption : "", text ? text : "");
    return 1; /* IDOK */
}
