/* Stand-in for the Windows user32.dll calls of the add-in; there is no Windows desktop, so each call reports success. */

/* No previous parent is known; the new parent stands for the non-null success value. */
void *SetParent(void *child, void *parent)
{
    return parent;
}

int ShowWindow(void *hwnd, unsigned cmd)
{
    return 1;
}

int UpdateWindow(void *hwnd)
{
    return 1;
}

int SetCursorPos(int x, int y)
{
    return 1;
}
