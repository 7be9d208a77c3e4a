/* Stand-in for Windows' user32.dll under Mono: there is no foreground window. */
int GetForegroundWindow(void) { return 0; }
