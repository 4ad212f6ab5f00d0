/* Stand-in for the Windows user32.DLL call FlashWindow that ChatForm's blink timer makes. There
 * is no taskbar to flash here: it does nothing and returns 0. Mono loads it as
 * libuser32.DLL.so from beside the program. */
int FlashWindow(int hwnd, int bInvert)
{
	return 0;
}
