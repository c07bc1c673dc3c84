/*
 * Wraps a native window handle as an IWin32Window so that Windows Forms can use the window, for
 * example as a dialog owner. It also offers thin wrappers over user32 SendMessage, InvalidateRect
 * and UpdateWindow for that handle.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ZalroFen.MxExtension {
  public class Win32Window : IWin32Window {
    [DllImport("user32.dll")]
    static extern int SendMessage(IntPtr hWnd, uint message, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    static extern int InvalidateRect(IntPtr hWnd, IntPtr rect, int erase);

    [DllImport("user32.dll")]
    static extern int UpdateWindow(IntPtr hWnd);

    System.IntPtr _hWnd;

    /// <summary>
    /// Takes the handle as an int and widens it to an IntPtr.
    /// </summary>
    public Win32Window(int hWnd) {
      _hWnd = new System.IntPtr(hWnd);
    }

    public IntPtr Handle {
      get { return _hWnd; }
    }
    public int SendMessage(Win32Message message) {
      return SendMessage(message, IntPtr.Zero, IntPtr.Zero);
    }

    public int SendMessage(Win32Message message, IntPtr wParam, IntPtr lParam) {
      return SendMessage(System.Convert.ToUInt32(message), wParam, lParam);
    }

    public int SendMessage(uint message, IntPtr wParam, IntPtr lParam) {
      return Win32Window.SendMessage(_hWnd, message, wParam, lParam);
    }

    public void Invalidate(bool erase) {
      // A null rectangle invalidates the whole client area; any non-zero erase value asks for the
      // background to be erased.
      InvalidateRect(_hWnd, System.IntPtr.Zero, erase ? -1 : 0);
    }

    public void UpdateWindow() {
      // Repaints at once if the window has an invalid region, rather than waiting for the message
      // queue.
      UpdateWindow(_hWnd);
    }
  }
}
