/*
 * Stand-in for the one function of Windows' user32.dll that the client calls, for Linux:
 * GetAsyncKeyState answers 0x8000 for Control (0x11) and Alt (0x12) while X's keymap has the
 * key down, else 0.
 */
#include <pthread.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>

static Display *display;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

int GetAsyncKeyState(int vKey)
{
	KeySym keysyms[2];
	char keys[32];
	int down = 0, i;

	if (vKey == 0x11) {
		keysyms[0] = XK_Control_L;
		keysyms[1] = XK_Control_R;
	} else if (vKey == 0x12) {
		keysyms[0] = XK_Alt_L;
		keysyms[1] = XK_Alt_R;
	} else {
		return 0;
	}

	pthread_mutex_lock(&lock);
	if (display == NULL)
		display = XOpenDisplay(NULL);
	if (display != NULL) {
		XQueryKeymap(display, keys);
		for (i = 0; i < 2; i++) {
			KeyCode code = XKeysymToKeycode(display, keysyms[i]);
			if (code != 0 && (keys[code / 8] & (1 << (code % 8))))
				down = 1;
		}
	}
	pthread_mutex_unlock(&lock);
	return down ? 0x8000 : 0;
}
