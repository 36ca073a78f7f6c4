/*
 * Tests Module1 against the host tables it touches. Each test builds objects with OperatorNew,
 * sets host state such as windows, list rows, timers, images and tokens directly, then calls
 * Module1 or routes a message through a class's message map with WndOnWndMsg. It then checks those
 * tables and raw fields at byte offsets. The helpers Dialog, WindowAt, AssertBound, Send and
 * Notify repeat the framework's steps: create the dialog's window, run its data exchange so each
 * control's handle at +32 is set, then dispatch messages. The static tables are not reset between
 * tests, so windows, rows and devices pile up unless a test clears them.
 */
using System;
using Xunit;

// The stand-ins keep the host's state in static tables, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class Module1Tests {
    /// <summary>
    /// Signed forms of the HRESULTs E_INVALIDARG (0x80070057) and STRSAFE_E_INSUFFICIENT_BUFFER
    /// (0x8007007A) that the string functions are expected to return; success is 0.
    /// </summary>
    private const int InvalidArgument = -2147024809;
    private const int InsufficientBuffer = -2147024774;

    /// <summary>
    /// OperatorNew zeroes the block, so every field and byte offset reads 0 until a test writes it.
    /// The tests rely on this, for example for the null next link of the last list node.
    /// </summary>
    private static T* New<T>() where T : unmanaged {
        return (T*)Module1.OperatorNew((uint)sizeof(T));
    }

    /// <summary>
    /// The block is zeroed, so the copy is terminated only while text.Length is below size:
    /// Text("abc", 16) leaves bytes 3 to 15 at 0. Each char is narrowed to one byte, so only ASCII
    /// text round-trips.
    /// </summary>
    private static sbyte* Text(string text, int size = 64) {
        sbyte* buffer = (sbyte*)Module1.OperatorNew((uint)size);
        for (int i = 0; i < text.Length; i++) {
            *(buffer + i) = (sbyte)text[i];
        }

        return buffer;
    }

    /// <summary>
    /// The window of the CWnd at offset of obj.
    /// </summary>
    private static Window WindowAt(void* obj, int offset = 0) {
        // Reads the handle that every CWnd keeps at +32. A control that was never bound holds 0,
        // which is not a key in the table, so the lookup throws.
        return Module1.Windows[*(nint*)((nint)obj + offset + 32)];
    }

    /// <summary>
    /// Makes the dialog's window and binds its controls, as the framework does on creation.
    /// </summary>
    private static T* Dialog<T>(delegate*<T*, CDataExchange*, void> doDataExchange, uint template = 100u) where T : unmanaged {
        T* dialog = New<T>();
        Assert.Equal(1, Module1.DialogCreate((CDialog*)dialog, template, null));
        CDataExchange exchange = new CDataExchange { m_pDlgWnd = (CWnd*)dialog };
        // Running the class's DoDataExchange binds the control fields. Handlers that reach a
        // control through its +32 handle depend on this step having run first.
        doDataExchange(dialog, &exchange);
        return dialog;
    }

    /// <summary>
    /// Passes only when the field at offset was bound to a window that has that control ID and is
    /// owned by this dialog's own window.
    /// </summary>
    private static void AssertBound(void* dialog, int offset, int id) {
        Window control = WindowAt(dialog, offset);
        Assert.Equal(id, control.Id);
        Assert.Equal(*(nint*)((nint)dialog + 32), control.Parent);
    }

    /// <summary>
    /// WndOnWndMsg answers 1 when a map entry took the message and 0 when none matched, so a result
    /// of 0 shows the class maps no handler for it.
    /// </summary>
    private static int Send(void* wnd, AFX_MSGMAP* map, uint message, uint wParam = 0u, nint lParam = 0) {
        return Module1.WndOnWndMsg((CWnd*)wnd, map, message, wParam, lParam);
    }

    /// <summary>
    /// WM_NOTIFY (78) carries the NMHDR in lParam, and entries match on its code and idFrom. The
    /// header lives on this stack frame, so it is valid only during the call. Asserting 1 makes a
    /// missing entry for that code and ID fail the test.
    /// </summary>
    private static void Notify(void* wnd, AFX_MSGMAP* map, uint code, uint id) {
        tagNMHDR header = new tagNMHDR { idFrom = id, code = code };
        Assert.Equal(1, Send(wnd, map, 78u, id, (nint)(&header)));
    }

    /// <summary>
    /// TimeGetCurrent is expected to return the CTime it was given, with the seconds since 1970 in
    /// its first 8 bytes. The range allows two seconds for the clock to tick between the reads.
    /// </summary>
    [Fact]
    public void CurrentTimeIsTheClockSeconds() {
        long before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        ATL.CTime time = default;
        Assert.True(Module1.TimeGetCurrent(&time) == &time);
        Assert.InRange(*(long*)&time, before, before + 2);
    }

    /// <summary>
    /// Sizes count chars including the terminator. With 10, "abc" has room for 6 more chars, which
    /// gives "abchello " and the buffer error. A size of 0 is rejected. So is a dest with no
    /// terminator within its 4 chars, and "abcd" is then left unchanged.
    /// </summary>
    [Fact]
    public void StringCchCatAppendsTruncatesAndRejects() {
        sbyte* dest = Text("abc", 16);
        Assert.Equal(0, Module1.StringCchCatA(dest, 16u, Text("de")));
        Assert.Equal("abcde", new string(dest));

        dest = Text("abc", 16);
        Assert.Equal(InsufficientBuffer, Module1.StringCchCatA(dest, 10u, Text("hello world")));
        Assert.Equal("abchello ", new string(dest));

        Assert.Equal(InvalidArgument, Module1.StringCchCatA(dest, 0u, Text("x")));
        dest = Text("abcd", 16);
        Assert.Equal(InvalidArgument, Module1.StringCchCatA(dest, 4u, Text("x")));
        Assert.Equal("abcd", new string(dest));
    }

    /// <summary>
    /// The size is in bytes and a wide char takes 2, so 16 holds 8 chars. 9 rounds down to 4 chars,
    /// which is room for "hel" and its terminator. 1 byte holds no char at all and is rejected.
    /// </summary>
    [Fact]
    public void StringCbCopyWCopiesAndTruncatesOnHalfTheBytes() {
        char* dest = stackalloc char[8];
        fixed (char* hello = "hello") {
            Assert.Equal(0, Module1.StringCbCopyW(dest, 16u, hello));
            Assert.Equal("hello", new string(dest));
            Assert.Equal(InsufficientBuffer, Module1.StringCbCopyW(dest, 9u, hello));
            Assert.Equal("hel", new string(dest));
            Assert.Equal(InvalidArgument, Module1.StringCbCopyW(dest, 1u, hello));
        }
    }

    [Fact]
    public void StringVPrintfWorkerFitsFillsAndOverflows() {
        // args is laid out like an x64 va_list, one 8-byte slot per argument: the pointer to "x"
        // first and 42 second, the order in which _vsnprintf walks them.
        long* args = stackalloc long[2];
        *(sbyte**)args = Text("x");
        *(args + 1) = 42;
        sbyte* format = Text("%s=%d");
        sbyte* dest = Text("", 16);
        uint length;

        // The second argument is the char count and the third is the maximum: 0 is rejected, 17
        // over a maximum of 16 is rejected, and 16 is accepted.
        Assert.Equal(InvalidArgument, Module1.StringValidateDest(dest, 0u, 2147483647u));
        Assert.Equal(InvalidArgument, Module1.StringValidateDest(dest, 17u, 16u));
        Assert.Equal(0, Module1.StringValidateDest(dest, 16u, 16u));

        Assert.Equal(0, Module1.StringVPrintfWorker(dest, 16u, &length, format, (sbyte*)args));
        Assert.Equal(("x=42", 4u), (new string(dest), length));

        // Prefilling with # shows that the terminator is really written. With 5 chars, the 4 of
        // "x=42" plus its 0 fit, so the call succeeds. With 4 chars only "x=4" is kept, and the
        // buffer error is returned with the length that fits.
        dest = Text("#########", 16);
        Assert.Equal(0, Module1.StringVPrintfWorker(dest, 5u, &length, format, (sbyte*)args));
        Assert.Equal(("x=42", 4u), (new string(dest), length));

        Assert.Equal(InsufficientBuffer, Module1.StringVPrintfWorker(dest, 4u, &length, format, (sbyte*)args));
        Assert.Equal(("x=4", 3u), (new string(dest), length));
    }

    /// <summary>
    /// A Bluetooth class of device holds the major class in bits 12 to 8 and the minor in bits 7 to
    /// 2, so 0x20C gives major 2 and minor 3. Setting one more flag (the third for the major check,
    /// the fourth for the minor) turns a match into a miss. 0x20F differs only in the two low
    /// format bits and gets the same answer.
    /// </summary>
    [Fact]
    public void ClassOfDeviceMatchesMajorAndMinorBits() {
        Assert.True(Module1.EntraEnMayorDevice(0x20Cu, false, false, false, true, false));
        Assert.True(Module1.EntraEnMinorDevice(0x20Cu, false, false, false, false, true, true));
        Assert.False(Module1.EntraEnMayorDevice(0x20Cu, false, false, true, true, false));
        Assert.False(Module1.EntraEnMinorDevice(0x20Cu, false, false, false, true, true, true));
        Assert.True(Module1.EntraEnMinorDevice(0x20Fu, false, false, false, false, true, true));
    }

    /// <summary>
    /// DameParam is expected to copy the text before the divider into param and shift the rest to
    /// the start of origen. Repeated calls therefore walk the tokens: "a,b,c" gives a, then b, then
    /// c with an empty rest once no divider is left.
    /// </summary>
    [Fact]
    public void DameParamSplitsAtTheDivider() {
        sbyte* param = Text("", 64);
        sbyte* origen = Text("Name=Foo");
        Module1.DameParam(origen, Text("="), param, 1);
        Assert.Equal(("Name", "Foo"), (new string(param), new string(origen)));

        origen = Text("a,b,c");
        foreach (var (token, rest) in new[] { ("a", "b,c"), ("b", "c"), ("c", "") }) {
            Module1.DameParam(origen, Text(","), param, 1);
            Assert.Equal((token, rest), (new string(param), new string(origen)));
        }

        // With the last argument 0, the lowercase divider "x" still splits at "X". An empty origen
        // gives an empty param.
        origen = Text("KeyXvalue");
        Module1.DameParam(origen, Text("x"), param, 0);
        Assert.Equal(("Key", "value"), (new string(param), new string(origen)));

        Module1.DameParam(Text(""), Text(","), param, 1);
        Assert.Equal("", new string(param));
    }

    /// <summary>
    /// Index 94 is SM_DIGITIZER. 0x40 alone answers true, while 0x13F, which sets every bit below
    /// 0x40 and 0x100 but not 0x40, answers false. So only bit 0x40 decides the result.
    /// </summary>
    [Fact]
    public void EsTouchReadsTheDigitizerBits() {
        Module1.SystemMetrics[94] = 0;
        Assert.False(Module1.EsTouch());
        Module1.SystemMetrics[94] = 0x40;
        Assert.True(Module1.EsTouch());
        Module1.SystemMetrics[94] = 0x13F;
        Assert.False(Module1.EsTouch());
        Assert.Equal(0, Module1.Is64BitWindows());
    }

    /// <summary>
    /// Handles 1 to 3 go straight into the table, below the range NewWindow hands out, and stay
    /// there for later tests. Each callback call answers 1. WM_CLOSE (16) is posted to each visible
    /// window and the hidden one is skipped.
    /// </summary>
    [Fact]
    public void KillScreenSaverFuncClosesVisibleWindows() {
        Window first = new Window(), hidden = new Window { Visible = false }, second = new Window();
        Module1.Windows[1] = first;
        Module1.Windows[2] = hidden;
        Module1.Windows[3] = second;

        Module1.ScreenCerrada = false;
        Module1.SoloUna = false;
        for (nint handle = 1; handle <= 3; handle++) {
            Assert.Equal(1, Module1.KillScreenSaverFunc((HWND__*)handle, 0));
        }

        Assert.Equal((16u, 0u, 0), Assert.Single(first.Posted));
        Assert.Empty(hidden.Posted);
        Assert.Single(second.Posted);
        Assert.True(Module1.ScreenCerrada);

        first.Posted.Clear();
        second.Posted.Clear();
        Module1.ScreenCerrada = false;
        // With SoloUna set, only the first visible window gets WM_CLOSE. ScreenCerrada is reset
        // first so the second pass starts from the same state as the first.
        Module1.SoloUna = true;
        for (nint handle = 1; handle <= 3; handle++) {
            Module1.KillScreenSaverFunc((HWND__*)handle, 0);
        }

        Assert.Single(first.Posted);
        Assert.Empty(second.Posted);
    }

    [Fact]
    public void WindowAndControlCalls() {
        CMain* main = Dialog<CMain>(&Module1.MainDoDataExchange);
        Window window = WindowAt(main);
        // The modal-state calls are expected to disable the main window and then enable it again.
        Module1.WndBeginModalState((CWnd*)main);
        Assert.False(window.Enabled);
        Module1.WndEndModalState((CWnd*)main);
        Assert.True(window.Enabled);

        // 1025 is WM_USER + 1. The posted message is only recorded in the window's Posted list.
        Assert.Equal(1, Module1.WndPostMessage((CWnd*)main, 1025u, 7u, 9));
        Assert.Equal((1025u, 7u, 9), Assert.Single(window.Posted));
        Assert.Equal(1, Module1.WndMessageBox((CWnd*)main, Text("text"), Text("caption"), 0u));

        // The button at +144 and the list at +228 are main dialog controls bound by
        // MainDoDataExchange. Their windows are read and set through WindowAt.
        CButton* button = (CButton*)((nint)main + 144);
        WindowAt(button).Check = 1;
        Assert.Equal(1, Module1.ButtonGetCheck(button));

        CListCtrl* list = (CListCtrl*)((nint)main + 228);
        foreach (bool selected in new[] { false, true, false, true }) {
            WindowAt(list).Rows.Add(new ListRow { Text = "row", Selected = selected });
        }

        Assert.Equal(4, Module1.ListGetItemCount(list));
        // A POSITION is the item index plus 1. With rows unselected, selected, unselected,
        // selected, a pos of 2 starts at item 1, which is returned. pos then moves to 4, the next
        // selected item 3 plus 1. Returning item 3 leaves no selected item after it, so pos
        // becomes null.
        __POSITION* pos = (__POSITION*)2;
        Assert.Equal(1, Module1.ListGetNextSelectedItem(list, &pos));
        Assert.Equal(4, (int)(nint)pos);
        Assert.Equal(3, Module1.ListGetNextSelectedItem(list, &pos));
        Assert.True(pos == null);
    }

    [Fact]
    public void GraphicsKeepsModesAndTheLastFailure() {
        // The graphics handle is the int at +0, and it must be in GdipGraphics for the flat calls
        // to succeed.
        Gdiplus.Graphics* graphics = New<Gdiplus.Graphics>();
        *(int*)graphics = 7;
        Module1.GdipGraphics[7] = new GpGraphics();
        Assert.Equal(Gdiplus.Status.Ok, Module1.GraphicsSetInterpolationMode(graphics, Gdiplus.InterpolationMode.HighQualityBicubic));
        Assert.Equal(Gdiplus.Status.Ok, Module1.GraphicsSetSmoothingMode(graphics, Gdiplus.SmoothingMode.AntiAlias));
        Assert.Equal(Gdiplus.InterpolationMode.HighQualityBicubic, Module1.GdipGraphics[7].Interpolation);
        Assert.Equal(Gdiplus.SmoothingMode.AntiAlias, Module1.GdipGraphics[7].Smoothing);

        Gdiplus.Image* image = New<Gdiplus.Image>();
        *(int*)((nint)image + 4) = 11;
        Module1.GdipImages.Add(11);
        Assert.Equal(Gdiplus.Status.Ok, Module1.GraphicsDrawImage(graphics, image, 0, 0, 10, 10));
        // Drawing a null image fails and the status is kept at +4. The next successful call leaves
        // that status in place, so only a failure is expected to overwrite it.
        Assert.Equal(Gdiplus.Status.InvalidParameter, Module1.GraphicsDrawImage(graphics, null, 0, 0, 10, 10));
        Assert.Equal((int)Gdiplus.Status.InvalidParameter, *(int*)((nint)graphics + 4));
        Assert.Equal(Gdiplus.Status.Ok, Module1.GraphicsSetSmoothingMode(graphics, Gdiplus.SmoothingMode.None));
        Assert.Equal((int)Gdiplus.Status.InvalidParameter, *(int*)((nint)graphics + 4));

        Gdiplus.Graphics* unknown = New<Gdiplus.Graphics>();
        *(int*)unknown = 99;
        Assert.Equal(Gdiplus.Status.InvalidParameter, Module1.GraphicsSetInterpolationMode(unknown, Gdiplus.InterpolationMode.Bilinear));
        Assert.Equal((int)Gdiplus.Status.InvalidParameter, *(int*)((nint)unknown + 4));
        *(int*)((nint)unknown + 4) = 0;
        Assert.Equal(Gdiplus.Status.InvalidParameter, Module1.GraphicsSetSmoothingMode(unknown, Gdiplus.SmoothingMode.None));
        Assert.Equal((int)Gdiplus.Status.InvalidParameter, *(int*)((nint)unknown + 4));

        // The block comes from NativeMemory.Alloc to match the NativeMemory.Free that GdipFree
        // applies to blocks listed in GdipBlocks. The free must also drop the block from that set.
        void* block = System.Runtime.InteropServices.NativeMemory.Alloc(16);
        Module1.GdipBlocks.Add((nint)block);
        Module1.GdiplusFree(block);
        Assert.DoesNotContain((nint)block, Module1.GdipBlocks);
    }

    [Fact]
    public void BitmapMakesGdiHandlesOrKeepsTheFailure() {
        // A bitmap keeps its handle at +4, like an Image, so its last status is at +8. Both GDI
        // handles must land in GdiObjects so that a later DeleteObject finds them.
        Gdiplus.Bitmap* bitmap = New<Gdiplus.Bitmap>();
        *(int*)((nint)bitmap + 4) = 12;
        Module1.GdipImages.Add(12);
        Gdiplus.Color color = default;
        HBITMAP__* hbitmap;
        HICON__* hicon;
        Assert.Equal(Gdiplus.Status.Ok, Module1.BitmapGetHBITMAP(bitmap, &color, &hbitmap));
        Assert.Equal(Gdiplus.Status.Ok, Module1.BitmapGetHICON(bitmap, &hicon));
        Assert.Contains((uint)(nint)hbitmap, Module1.GdiObjects);
        Assert.Contains((uint)(nint)hicon, Module1.GdiObjects);

        // Once handle 12 is gone from GdipImages, each call fails and the status is written at +8.
        Module1.GdipImages.Remove(12);
        Assert.Equal(Gdiplus.Status.InvalidParameter, Module1.BitmapGetHICON(bitmap, &hicon));
        Assert.Equal((int)Gdiplus.Status.InvalidParameter, *(int*)((nint)bitmap + 8));
        Assert.Equal(Gdiplus.Status.InvalidParameter, Module1.BitmapGetHBITMAP(bitmap, &color, &hbitmap));
    }

    /// <summary>
    /// Gives the photo at offset of obj a live image, two bitmaps and a started GDI+ token.
    /// </summary>
    private static void LoadPhoto(void* obj, int offset) {
        // The offsets follow CFoto: bitmaps at +884 and +888, the GDI+ token at +892 and the image
        // at +896. The distinct values 21 to 24 tie each table check back to one field.
        nint photo = (nint)obj + offset;
        *(int*)(photo + 896) = 21;
        *(int*)(photo + 884) = 22;
        *(int*)(photo + 888) = 23;
        *(int*)(photo + 892) = 24;
        Module1.GdipImages.Add(21);
        Module1.GdiObjects.Add(22);
        Module1.GdiObjects.Add(23);
        Module1.GdipTokens.Add(24);
    }

    private static void AssertPhotoReleased(void* obj, int offset) {
        nint photo = (nint)obj + offset;
        // The token field itself is not checked for 0, only that its token left GdipTokens.
        Assert.Equal((0, 0, 0), (*(int*)(photo + 896), *(int*)(photo + 884), *(int*)(photo + 888)));
        Assert.DoesNotContain(21, Module1.GdipImages);
        Assert.DoesNotContain(22u, Module1.GdiObjects);
        Assert.DoesNotContain(23u, Module1.GdiObjects);
        Assert.DoesNotContain(24u, Module1.GdipTokens);
    }

    /// <summary>
    /// WM_DESTROY (2) releases the photo. After 21 and 22 are added back, a second FotoRelease must
    /// leave them alone because the fields are now 0, so the release happens only once.
    /// </summary>
    [Fact]
    public void PhotoViewReleasesItsImagesOnce() {
        CFoto* foto = New<CFoto>();
        LoadPhoto(foto, 0);
        Assert.Equal(1, Send(foto, Module1.FotoGetMessageMap(foto), 2u));
        AssertPhotoReleased(foto, 0);

        Module1.GdipImages.Add(21);
        Module1.GdiObjects.Add(22);
        Module1.FotoRelease(foto);
        Assert.Contains(21, Module1.GdipImages);
        Assert.Contains(22u, Module1.GdiObjects);
    }

    [Fact]
    public void FullScreenViewEndsTheShow() {
        CFullScreen* primary = New<CFullScreen>();
        // CPrin must point at the primary view before the second view is created under it.
        Module1.CPrin = (CWnd*)primary;
        Assert.Equal(1, Module1.FullScreenCreate(primary, null, (HMONITOR__*)0x51, 0));
        CFullScreen* other = New<CFullScreen>();
        Assert.Equal(1, Module1.FullScreenCreate(other, Module1.CPrin, (HMONITOR__*)0x52, 1));
        // The second view's monitor goes to +1068 and its index to +2132. Its window uses template
        // 132 and is owned by the primary's window.
        Assert.Equal(0x52, *(nint*)((nint)other + 1068));
        Assert.Equal(1, *(int*)((nint)other + 2132));
        Assert.Equal((132u, *(nint*)((nint)primary + 32)), (WindowAt(other).Template, WindowAt(other).Parent));

        CDataExchange exchange = new CDataExchange { m_pDlgWnd = (CWnd*)other };
        Module1.FullScreenDoDataExchange(other, &exchange);
        foreach (var (offset, id) in new[] { (116, 1044), (2188, 1072), (2280, 1089), (2364, 1), (2448, 1090) }) {
            AssertBound(other, offset, id);
        }

        AFX_MSGMAP* map = Module1.FullScreenGetMessageMap(other);
        // 512 is WM_MOUSEMOVE. The second view's window is owned by the primary's, so destroying
        // the primary marks both destroyed in the host table.
        Assert.Equal(1, Send(other, map, 512u));
        Assert.True(WindowAt(primary).Destroyed && WindowAt(other).Destroyed);
        // WM_PAINT (15) forwarded by the view is expected to answer 0.
        Assert.Equal(0, Module1.FullScreenForwardMessage(other, 15u, 0u, 0));
    }

    [Fact]
    public void FullScreenInputAndCommandDestroyThePrimaryView() {
        // 513 is WM_LBUTTONDOWN and 1024 is WM_USER. 0 marks the case that calls
        // FullScreenOnCommand directly. Each view is also CPrin, so the primary that gets
        // destroyed is the view itself.
        foreach (uint message in new[] { 513u, 1024u, 0u }) {
            CFullScreen* view = New<CFullScreen>();
            Module1.CPrin = (CWnd*)view;
            Module1.FullScreenCreate(view, null, null, 0);
            if (message == 0u) {
                Module1.FullScreenOnCommand(view);
            } else {
                Assert.Equal(1, Send(view, Module1.FullScreenGetMessageMap(view), message));
            }

            Assert.True(WindowAt(view).Destroyed);
        }
    }

    [Fact]
    public void FullScreenCloseAndDestroyStopTimersAndReleaseThePhoto() {
        CFullScreen* view = New<CFullScreen>();
        Module1.FullScreenCreate(view, null, null, 0);
        AFX_MSGMAP* map = Module1.FullScreenGetMessageMap(view);
        // WM_CLOSE (16) kills timer 14 alone and keeps 8. WM_DESTROY then clears both timers,
        // releases the photo at +116 and clears byte 400 of the main dialog, so Module1.Main must
        // be set beforehand.
        WindowAt(view).Timers.UnionWith(new[] { 14u, 8u });
        Assert.Equal(1, Send(view, map, 16u));
        Assert.Equal(new[] { 8u }, WindowAt(view).Timers);

        WindowAt(view).Timers.Add(14u);
        LoadPhoto(view, 116);
        Module1.Main = New<CMain>();
        *(byte*)((nint)Module1.Main + 400) = 1;
        Assert.Equal(1, Send(view, map, 2u));
        Assert.Empty(WindowAt(view).Timers);
        AssertPhotoReleased(view, 116);
        Assert.Equal(0, *(byte*)((nint)Module1.Main + 400));
    }

    [Fact]
    public void DeviceListFillsOnTimer34AndEnablesOkOnSelection() {
        // The device table is static, so it is cleared before filling.
        Module1.DevicesInRange.Clear();
        Module1.DevicesInRange.Add(new BluetoothDevice { Name = "Phone", ClassOfDevice = 0x20C });
        Module1.DevicesInRange.Add(new BluetoothDevice { Name = "Headset", ClassOfDevice = 0x404 });
        CListDevices* dialog = Dialog<CListDevices>(&Module1.ListDevicesDoDataExchange);
        AssertBound(dialog, 116, 1036);
        AssertBound(dialog, 200, 1);
        AFX_MSGMAP* map = Module1.ListDevicesGetMessageMap(dialog);
        Window list = WindowAt(dialog, 116);
        WindowAt(dialog).Timers.Add(34u);

        // A WM_TIMER for ID 33 adds nothing. ID 34 fills the list in search order, Phone then
        // Headset, and kills timer 34.
        Assert.Equal(1, Send(dialog, map, 275u, 33u));
        Assert.Empty(list.Rows);
        Assert.Equal(1, Send(dialog, map, 275u, 34u));
        Assert.Equal(new[] { "Phone", "Headset" }, list.Rows.ConvertAll(row => row.Text));
        Assert.Empty(WindowAt(dialog).Timers);

        list.Rows[1].Selected = true;
        // LVN_ITEMCHANGED (-101 as unsigned) from list 1036 enables the OK button at +200 (ID 1)
        // while a row is selected, and disables it when none is.
        Notify(dialog, map, 4294967195u, 1036u);
        Assert.True(WindowAt(dialog, 200).Enabled);
        list.Rows[1].Selected = false;
        Notify(dialog, map, 4294967195u, 1036u);
        Assert.False(WindowAt(dialog, 200).Enabled);
    }

    [Fact]
    public void DeviceListStaysEmptyWithNoDeviceInRange() {
        Module1.DevicesInRange.Clear();
        CListDevices* dialog = Dialog<CListDevices>(&Module1.ListDevicesDoDataExchange);
        // With no device in range, BluetoothFindFirstDevice answers null, so no row is added.
        Module1.AgregaDevicesLista((CListCtrl*)((nint)dialog + 116));
        Assert.Empty(WindowAt(dialog, 116).Rows);
    }

    [Fact]
    public void LoginEndsOnItsTimerOrClose() {
        foreach (uint message in new[] { 275u, 16u }) {
            CLogin* login = Dialog<CLogin>(&Module1.LoginDoDataExchange);
            AssertBound(login, 116, 1048);
            AFX_MSGMAP* map = Module1.LoginGetMessageMap(login);
            *(int*)((nint)login + 228) = 9;
            WindowAt(login).Result = -1;
            if (message == 275u) {
                // A timer ID other than the one at +228 leaves the dialog shown.
                Send(login, map, message, 8u);
                Assert.True(WindowAt(login).Visible);
            }

            // The matching timer, or WM_CLOSE, hides the dialog with result 0 and does not destroy
            // it.
            Send(login, map, message, 9u);
            Assert.Equal((false, 0, false), (WindowAt(login).Visible, WindowAt(login).Result, WindowAt(login).Destroyed));

            login = Dialog<CLogin>(&Module1.LoginDoDataExchange);
            *(int*)((nint)login + 228) = 9;
            *(byte*)((nint)login + 232) = 1;
            Send(login, map, message, 9u);
            Assert.True(WindowAt(login).Destroyed);
        }
    }

    [Fact]
    public void LoginDestroyKillsItsTimerOnceAndButtonUpReleasesCapture() {
        CLogin* login = Dialog<CLogin>(&Module1.LoginDoDataExchange);
        AFX_MSGMAP* map = Module1.LoginGetMessageMap(login);
        *(int*)((nint)login + 228) = 9;
        WindowAt(login).Timers.Add(9u);
        // The first WM_DESTROY kills timer 9 and zeroes +228. The second leaves the re-added
        // timer, because the stored ID is now 0.
        Send(login, map, 2u);
        Assert.Empty(WindowAt(login).Timers);
        Assert.Equal(0, *(int*)((nint)login + 228));
        WindowAt(login).Timers.Add(9u);
        Send(login, map, 2u);
        Assert.Single(WindowAt(login).Timers);

        *(byte*)((nint)login + 208) = 1;
        Module1.Capture = *(nint*)((nint)login + 32);
        // With the flag at +208 set and capture on the login window, WM_LBUTTONUP (514) clears
        // both the flag and the capture.
        Assert.Equal(1, Send(login, map, 514u));
        Assert.Equal(0, *(byte*)((nint)login + 208));
        Assert.Equal(0, Module1.Capture);
    }

    [Fact]
    public void BlueToothMarksSelectedDevicesAndCleansUpOnDestroy() {
        CBlueTooth* dialog = Dialog<CBlueTooth>(&Module1.BlueToothDoDataExchange);
        foreach (var (offset, id) in new[] { (120, 1065), (204, 1036), (288, 1019), (376, 1072), (464, 1091), (548, 1073) }) {
            AssertBound(dialog, offset, id);
        }

        AFX_MSGMAP* map = Module1.BlueToothGetMessageMap(dialog);
        Assert.Equal(0, Module1.BlueToothHasMajorDevice(dialog));
        // The three zeroed nodes form the list at +116 through their next pointers at +28, and the
        // last one ends in null. Rows of the list control at +288 (ID 1019) pair with the nodes in
        // order.
        BTDevices*[] nodes = { New<BTDevices>(), New<BTDevices>(), New<BTDevices>() };
        *(BTDevices**)((nint)dialog + 116) = nodes[0];
        *(BTDevices**)((nint)nodes[0] + 28) = nodes[1];
        *(BTDevices**)((nint)nodes[1] + 28) = nodes[2];
        Window list = WindowAt(dialog, 288);
        foreach (bool selected in new[] { false, true, true }) {
            list.Rows.Add(new ListRow { Text = "device", Selected = selected });
        }

        byte[] Marks() {
            return new[] { *(byte*)((nint)nodes[0] + 13), *(byte*)((nint)nodes[1] + 13), *(byte*)((nint)nodes[2] + 13) };
        }

        // A notify with code -2 (as unsigned) from 1019 copies each row's selection into its
        // node's byte +13. Rows 1 and 2 mark nodes 1 and 2, and any marked node makes
        // BlueToothHasMajorDevice answer 1.
        Notify(dialog, map, 4294967294u, 1019u);
        Assert.Equal(new byte[] { 0, 1, 1 }, Marks());
        Assert.Equal(1, Module1.BlueToothHasMajorDevice(dialog));

        list.Rows.ForEach(row => row.Selected = false);
        Notify(dialog, map, 4294967294u, 1019u);
        Assert.Equal(new byte[] { 0, 0, 0 }, Marks());
        Assert.Equal(0, Module1.BlueToothHasMajorDevice(dialog));

        Module1.Salir = false;
        // 0x77 is put in Processes so TerminateProcess finds it. WM_DESTROY is expected to set
        // Salir, kill timer 5, null the list at +116 and end that process.
        Module1.ProcesoBT = (void*)0x77;
        Module1.Processes.Add(0x77);
        WindowAt(dialog).Timers.Add(5u);
        Assert.Equal(1, Send(dialog, map, 2u));
        Assert.True(Module1.Salir);
        Assert.Empty(WindowAt(dialog).Timers);
        Assert.True(*(BTDevices**)((nint)dialog + 116) == null);
        Assert.Empty(Module1.Processes);
    }

    [Fact]
    public void AboutBindsItsControlAndIgnoresOkAndCancel() {
        CABT* about = Dialog<CABT>(&Module1.AbtDoDataExchange);
        AssertBound(about, 116, 1070);
        // Each ignored handler must leave every byte of the object unchanged and the window still
        // shown.
        byte[] before = new ReadOnlySpan<byte>(about, sizeof(CABT)).ToArray();
        Module1.AbtIgnoredHandler(about);
        Module1.AbtIgnoredHandler2(about);
        Assert.Equal(before, new ReadOnlySpan<byte>(about, sizeof(CABT)).ToArray());
        Assert.True(WindowAt(about).Visible);

        CLogin* login = Dialog<CLogin>(&Module1.LoginDoDataExchange);
        Module1.LoginIgnoredHandler(login);
        Assert.True(WindowAt(login).Visible);
    }

    [Fact]
    public void MainBindsItsControls() {
        CMain* main = Dialog<CMain>(&Module1.MainDoDataExchange);
        foreach (var (offset, id) in new[] { (144, 1052), (228, 1037), (312, 1042) }) {
            AssertBound(main, offset, id);
        }

        // 0 means the main dialog's map has no entry for WM_DESTROY.
        Assert.Equal(0, Send(main, Module1.MainGetMessageMap(main), 2u));
    }
}
