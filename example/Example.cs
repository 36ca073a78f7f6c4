// Does the host's part for the device list dialog: the radio's devices in range, the dialog's
// creation, its timer and the user's selection; the dialog's own code does the rest.
internal static class Example {
    private static unsafe void Main() {
        Module1.DevicesInRange.Add(new BluetoothDevice { Name = "Phone", ClassOfDevice = 0x20C });
        Module1.DevicesInRange.Add(new BluetoothDevice { Name = "Headset", ClassOfDevice = 0x404 });

        CListDevices* dialog = (CListDevices*)Module1.OperatorNew((uint)sizeof(CListDevices));
        Module1.DialogCreate((CDialog*)dialog, 100u, null);
        CDataExchange exchange = new CDataExchange { m_pDlgWnd = (CWnd*)dialog };
        Module1.ListDevicesDoDataExchange(dialog, &exchange);
        AFX_MSGMAP* map = Module1.ListDevicesGetMessageMap(dialog);

        // WM_TIMER (275) 34.
        Module1.WndOnWndMsg((CWnd*)dialog, map, 275u, 34u, 0);
        Window list = Module1.Windows[*(nint*)((nint)dialog + 116 + 32)];
        foreach (ListRow row in list.Rows) {
            System.Console.WriteLine($"device: {row.Text}");
        }

        // WM_NOTIFY (78) LVN_ITEMCHANGED (-101) from the list 1036, with no row and then the first
        // row selected by the user.
        tagNMHDR header = new tagNMHDR { idFrom = 1036u, code = 4294967195u };
        Window ok = Module1.Windows[*(nint*)((nint)dialog + 200 + 32)];
        foreach (bool selected in new[] { false, true }) {
            list.Rows[0].Selected = selected;
            Module1.WndOnWndMsg((CWnd*)dialog, map, 78u, 1036u, (nint)(&header));
            System.Console.WriteLine($"first row selected: {selected}, OK enabled: {ok.Enabled}");
        }
    }
}
