/* Stand-in for Windows's user32.dll under Mono on Linux: only the call that src/ makes. */
#include <stddef.h>

/* No window of this program is a native Windows window, so none is active. */
void *GetActiveWindow(void)
{
	return NULL;
}
