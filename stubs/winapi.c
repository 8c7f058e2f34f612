/* Stand-in for the Windows host (user32 / kernel32) under Mono: each function the programs
   import does nothing and returns 0. Mapped with <dllmap> in each program's .config. */
void *FindWindow(void *zero, void *caption) { return 0; }
int PostMessage(void *hwnd, unsigned msg, int wparam, int lparam) { return 0; }
int GetScrollRange(void *hwnd, int bar, int *min, int *max) { return 0; }
void *SendMessage(void *hwnd, int msg, void *wparam, void *lparam) { return 0; }
