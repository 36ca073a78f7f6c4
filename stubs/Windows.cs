// Stand-in for the Windows host: user32, kernel32 and gdi32. A window is a record in a table keyed by
// its handle; timers, processes, GDI objects and system metrics are plain tables too. Tests and the
// example set this state directly, as the user or the system would.
using System.Collections.Generic;

internal struct HWND__ {
}

internal struct HBITMAP__ {
}

internal struct HICON__ {
}

internal struct HMONITOR__ {
}

internal unsafe struct tagNMHDR {
    internal HWND__* hwndFrom;
    internal nuint idFrom;
    internal uint code;
}

internal unsafe struct LVITEMW {
    internal uint mask;
    internal int iItem;
    internal int iSubItem;
    internal uint state;
    internal uint stateMask;
    internal char* pszText;
}

internal class ListRow {
    internal string Text;
    internal bool Selected;
}

internal class Window {
    internal int Id;
    internal uint Template;
    internal nint Parent;
    internal bool Enabled = true;
    internal bool Visible = true;
    internal bool Destroyed;
    internal int Result;
    internal int Check;
    internal HashSet<uint> Timers = new HashSet<uint>();
    internal List<(uint Message, uint WParam, int LParam)> Posted = new List<(uint, uint, int)>();
    internal List<ListRow> Rows = new List<ListRow>();
}

internal partial class Module1 {
    internal static Dictionary<nint, Window> Windows = new Dictionary<nint, Window>();
    internal static HashSet<nint> Processes = new HashSet<nint>();
    internal static HashSet<uint> GdiObjects = new HashSet<uint>();
    internal static Dictionary<int, int> SystemMetrics = new Dictionary<int, int>();
    internal static nint Capture;
    private static nint lastHandle = 0x10000;

    /// <summary>
    /// Adds a window to the table and returns its handle.
    /// </summary>
    internal static nint NewWindow(Window window) {
        lastHandle += 4;
        Windows[lastHandle] = window;
        return lastHandle;
    }

    internal static unsafe int EnableWindow(HWND__* hWnd, int bEnable) {
        if (!Windows.TryGetValue((nint)hWnd, out Window window)) {
            return 0;
        }

        int wasDisabled = window.Enabled ? 0 : 1;
        window.Enabled = bEnable != 0;
        return wasDisabled;
    }

    /// <summary>
    /// Only the window's own flag counts here. The Windows call also answers 0 when any parent
    /// window is hidden.
    /// </summary>
    internal static unsafe int IsWindowVisible(HWND__* hWnd) {
        return Windows.TryGetValue((nint)hWnd, out Window window) && window.Visible ? 1 : 0;
    }

    internal static unsafe int PostMessageA(HWND__* hWnd, uint Msg, uint wParam, int lParam) {
        if (!Windows.TryGetValue((nint)hWnd, out Window window)) {
            return 0;
        }

        // Posted messages are only recorded here. They are never delivered to a handler as a
        // message loop would deliver them.
        window.Posted.Add((Msg, wParam, lParam));
        return 1;
    }

    /// <summary>
    /// BM_GETCHECK (240), LVM_GETITEMCOUNT (4100), LVM_GETNEXTITEM (4108) with LVNI_SELECTED,
    /// LVM_GETSELECTEDCOUNT (4146) and LVM_INSERTITEMW (4173). Anything else returns 0.
    /// </summary>
    internal static unsafe int SendMessageA(HWND__* hWnd, uint Msg, uint wParam, nint lParam) {
        if (!Windows.TryGetValue((nint)hWnd, out Window window)) {
            return 0;
        }

        switch (Msg) {
            case 240u:
                return window.Check;
            case 4100u:
                return window.Rows.Count;
            case 4108u:
                // wParam is the item to start after; -1 searches from the first item.
                for (int i = (int)wParam + 1; i < window.Rows.Count; i++) {
                    // Flags without LVNI_SELECTED always give -1 here, whereas Windows with
                    // LVNI_ALL (0) returns the next item.
                    if ((lParam & 2) != 0 && window.Rows[i].Selected) {
                        return i;
                    }
                }

                return -1;
            case 4146u:
                return window.Rows.FindAll(row => row.Selected).Count;
            case 4173u:
                LVITEMW* item = (LVITEMW*)lParam;
                int index = System.Math.Min(item->iItem, window.Rows.Count);
                window.Rows.Insert(index, new ListRow { Text = new string(item->pszText) });
                return index;
            default:
                return 0;
        }
    }

    internal static unsafe int KillTimer(HWND__* hWnd, uint uIDEvent) {
        return Windows.TryGetValue((nint)hWnd, out Window window) && window.Timers.Remove(uIDEvent) ? 1 : 0;
    }

    internal static int GetSystemMetrics(int nIndex) {
        return SystemMetrics.GetValueOrDefault(nIndex);
    }

    internal static int ReleaseCapture() {
        Capture = 0;
        return 1;
    }

    internal static unsafe int TerminateProcess(void* hProcess, uint uExitCode) {
        return Processes.Remove((nint)hProcess) ? 1 : 0;
    }

    internal static int DeleteObject(uint ho) {
        return GdiObjects.Remove(ho) ? 1 : 0;
    }
}
