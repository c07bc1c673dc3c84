/* Stands in for the two user32.dll window-repaint calls that Win32Window.cs imports (InvalidateRect,
   UpdateWindow). Both succeed; the host stand-in's own Refresh/PartialRefresh does the repainting. */

int InvalidateRect(void *hwnd, void *rect, int erase)
{
  return 1;
}

int UpdateWindow(void *hwnd)
{
  return 1;
}
