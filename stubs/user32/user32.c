/* Stand-in for Windows' user32.dll: SetParent and SetFocus return 0 and move no window. */
void *SetParent(void *clientHandle, void *parentHandle) { return 0; }
void *SetFocus(void *handle) { return 0; }
