// Stand-in for MFC: the class shells the module reaches by offset (every CWnd holds its window
// handle at +32), the CWnd and CDialog calls it makes, and WndOnWndMsg, the framework's dispatch of
// a message through a message map. Windows are the records of stubs/Windows.cs.
using System.Runtime.InteropServices;

internal struct CObject {
}

internal struct CArchive {
}

internal struct CDumpContext {
}

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct CWnd {
}

[StructLayout(LayoutKind.Sequential, Size = 116)]
internal struct CDialog {
}

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct CButton {
}

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct CListCtrl {
}

internal struct CRuntimeClass {
}

internal struct __POSITION {
}

internal unsafe struct CDataExchange {
    internal int m_bSaveAndValidate;
    internal CWnd* m_pDlgWnd;
}

internal struct CPoint {
    internal int x;
    internal int y;
}

/// <summary>
/// How a handler is called: AfxSig_vv void(), vw void(UINT), vwp void(UINT, CPoint), lwl
/// LRESULT(WPARAM, LPARAM), and notify void(NMHDR*, LRESULT*) for WM_NOTIFY.
/// </summary>
internal enum AfxSig : uint {
    vv,
    vw,
    vwp,
    lwl,
    notify,
}

internal unsafe struct AFX_MSGMAP_ENTRY {
    internal uint nMessage;
    internal uint nCode;
    internal uint nID;
    internal AfxSig nSig;
    internal void* pfn;
}

/// <summary>
/// The entries end with one whose nMessage is 0.
/// </summary>
internal unsafe struct AFX_MSGMAP {
    internal AFX_MSGMAP_ENTRY* lpEntries;
}

namespace ATL {
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct CTime {
    }
}

internal partial class Module1 {
    private static unsafe readonly CRuntimeClass* dialogClass = (CRuntimeClass*)NativeMemory.AllocZeroed(1);
    private static unsafe readonly CRuntimeClass* wndClass = (CRuntimeClass*)NativeMemory.AllocZeroed(1);

    /// <summary>
    /// CDialog::Create with the template's ID as its resource name: makes the dialog's window from
    /// the template, visible, owned by the parent's window.
    /// </summary>
    internal static unsafe int DialogCreateFromResource(CDialog* self, ushort nIDTemplate, CWnd* pParentWnd) {
        nint parent = pParentWnd != null ? *(nint*)((nint)pParentWnd + 32) : 0;
        *(nint*)((nint)self + 32) = NewWindow(new Window { Template = nIDTemplate, Parent = parent });
        return 1;
    }

    /// <summary>
    /// Binds the control object to the dialog's child window with that ID, made here when the
    /// template has not made it yet.
    /// </summary>
    internal static unsafe void DDX_Control(CDataExchange* pDX, int nIDC, CWnd* rControl) {
        nint dialog = *(nint*)((nint)pDX->m_pDlgWnd + 32);
        foreach (var (handle, window) in Windows) {
            if (window.Parent == dialog && window.Id == nIDC) {
                *(nint*)((nint)rControl + 32) = handle;
                return;
            }
        }

        *(nint*)((nint)rControl + 32) = NewWindow(new Window { Id = nIDC, Parent = dialog });
    }

    /// <summary>
    /// CDialog::GetThisClass, which RUNTIME_CLASS(CDialog) gives.
    /// </summary>
    internal static unsafe CRuntimeClass* DialogGetThisClass() {
        return dialogClass;
    }

    /// <summary>
    /// CWnd::GetThisClass, which RUNTIME_CLASS(CWnd) gives.
    /// </summary>
    internal static unsafe CRuntimeClass* WndGetThisClass() {
        return wndClass;
    }

    /// <summary>
    /// CWnd::MessageBox, named MessageBoxA in an ANSI build: shows the caption and text on standard
    /// output and answers IDOK.
    /// </summary>
    internal static unsafe int WndMessageBoxA(CWnd* self, sbyte* lpszText, sbyte* lpszCaption, uint nType) {
        System.Console.WriteLine($"[{new string(lpszCaption)}] {new string(lpszText)}");
        return 1;
    }

    /// <summary>
    /// CWnd::OnDestroy.
    /// </summary>
    internal static unsafe void WndOnDestroy(CWnd* self) {
    }

    /// <summary>
    /// CWnd::Default.
    /// </summary>
    internal static unsafe void WndDefault(CWnd* self) {
    }

    /// <summary>
    /// CWnd::DefWindowProc, named DefWindowProcA in an ANSI build.
    /// </summary>
    internal static unsafe int WndDefWindowProcA(CWnd* self, uint message, uint wParam, int lParam) {
        return 0;
    }

    /// <summary>
    /// CWnd::EnableWindow.
    /// </summary>
    internal static unsafe int WndEnableWindow(CWnd* self, int bEnable) {
        return EnableWindow(*(HWND__**)((nint)self + 32), bEnable);
    }

    /// <summary>
    /// CDialog::EndDialog: hides the window and keeps nResult as the dialog's result.
    /// </summary>
    internal static unsafe void DialogEndDialog(CDialog* self, int nResult) {
        Window window = Windows[*(nint*)((nint)self + 32)];
        window.Visible = false;
        window.Result = nResult;
    }

    /// <summary>
    /// CWnd::DestroyWindow: destroys the window and every window it owns.
    /// </summary>
    internal static unsafe int WndDestroyWindow(CWnd* self) {
        nint handle = *(nint*)((nint)self + 32);
        if (!Windows.ContainsKey(handle)) {
            return 0;
        }

        Destroy(handle);
        return 1;
    }

    private static void Destroy(nint handle) {
        Windows[handle].Destroyed = true;
        Windows[handle].Visible = false;
        foreach (var (owned, window) in Windows) {
            if (window.Parent == handle && !window.Destroyed) {
                Destroy(owned);
            }
        }
    }

    /// <summary>
    /// CWnd::OnWndMsg: finds the map's entry for the message (for WM_NOTIFY, by the NMHDR's code and
    /// idFrom) and calls its handler by signature. Returns 1 when an entry handled it.
    /// </summary>
    internal static unsafe int WndOnWndMsg(CWnd* self, AFX_MSGMAP* map, uint message, uint wParam, nint lParam) {
        tagNMHDR* header = (tagNMHDR*)lParam;
        for (AFX_MSGMAP_ENTRY* entry = map->lpEntries; entry->nMessage != 0; entry++) {
            if (entry->nMessage != message) {
                continue;
            }

            // WM_NOTIFY (78).
            if (message == 78u && (entry->nCode != header->code || entry->nID != header->idFrom)) {
                continue;
            }

            switch (entry->nSig) {
                case AfxSig.vv:
                    ((delegate*<CWnd*, void>)entry->pfn)(self);
                    break;
                case AfxSig.vw:
                    ((delegate*<CWnd*, uint, void>)entry->pfn)(self, wParam);
                    break;
                case AfxSig.vwp:
                    CPoint point = new CPoint { x = (short)lParam, y = (short)(lParam >> 16) };
                    ((delegate*<CWnd*, uint, CPoint, void>)entry->pfn)(self, wParam, point);
                    break;
                case AfxSig.lwl:
                    ((delegate*<CWnd*, uint, int, int>)entry->pfn)(self, wParam, (int)lParam);
                    break;
                case AfxSig.notify:
                    int result = 0;
                    ((delegate*<CWnd*, tagNMHDR*, int*, void>)entry->pfn)(self, header, &result);
                    break;
            }

            return 1;
        }

        return 0;
    }
}
