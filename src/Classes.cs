using System.Runtime.InteropServices;

// The program's own classes, laid out as Module1 reaches them by byte offset. Each size covers the
// last field Module1 touches; pointers take 8 bytes.

/// <summary>
/// The About dialog: its control 1070 at +116.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 200)]
internal struct CABT {
}

/// <summary>
/// The Bluetooth dialog: the device list at +116 and six controls from +120 to +548.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 632)]
internal struct CBlueTooth {
}

/// <summary>
/// The photo view: two bitmaps at +884 and +888, the GDI+ token at +892, the image at +896.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 900)]
internal struct CFoto {
}

/// <summary>
/// The full-screen view: its photo at +116, the monitor at +1068, its index at +2132 and four
/// controls from +2188 to +2448.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 2532)]
internal struct CFullScreen {
}

/// <summary>
/// The device list dialog: the list at +116 and the OK button at +200.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 284)]
internal struct CListDevices {
}

/// <summary>
/// The login dialog: a control at +116, a flag at +208, the timer ID at +228 and the no-modal-loop
/// flag at +232.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 236)]
internal struct CLogin {
}

/// <summary>
/// The main dialog: three controls from +144 to +312; byte 400 is set while the full-screen show
/// is on.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 404)]
internal struct CMain {
}

/// <summary>
/// One node of the Bluetooth dialog's device list: the marked flag at +13, the next node at +28.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct BTDevices {
}
