/* Stand-in for the two Windows user32 functions the code calls, for the desktop player on a system without them:
   there is no active window to hand over, and showing a window does nothing. */
void *GetActiveWindow(void) { return 0; }
int ShowWindow(void *hwnd, int cmdShow) { return 0; }
