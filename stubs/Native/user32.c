/* Stand-in for the three user32.dll calls ProfileService makes to refocus the game window after sign-in.
   There is no window to focus here: GetForegroundWindow answers 0, and the others do nothing. */
#include <stdint.h>

void *GetForegroundWindow(void) { return 0; }
int32_t SetForegroundWindow(void *window) { (void)window; return 0; }
int32_t ShowWindow(void *window, int32_t command) { (void)window; (void)command; return 0; }
