internal partial class Module1 {
    /// <summary>
    /// Stores the current time from _time64(0) as a 64-bit count in the first eight bytes of the
    /// CTime and returns the same pointer, so the caller can use the result directly as the CTime
    /// it filled.
    /// </summary>
    internal static unsafe ATL.CTime* TimeGetCurrent(ATL.CTime* self) {
        *(long*)self = _time64(0);
        return self;
    }

    /// <summary>
    /// Serializing, validating or dumping these objects has no effect; the bodies are empty.
    /// </summary>
    internal static unsafe void ObjectSerialize(CObject* self, CArchive* ar) {
    }

    internal static unsafe void ObjectAssertValid(CObject* self) {
    }

    internal static unsafe void ObjectDump(CObject* self, CDumpContext* dc) {
    }

    internal static unsafe void WndDoDataExchange(CWnd* self, CDataExchange* pDX) {
    }

    /// <summary>
    /// The window handle sits at offset 32 of every CWnd-based object in this file. Begin disables
    /// that window and End enables it again, so input is refused while the modal state lasts. The
    /// two must be paired or the window stays disabled.
    /// </summary>
    internal static unsafe void WndBeginModalState(CWnd* self) {
        EnableWindow(*(HWND__**)((nint)self + 32), 0);
    }

    internal static unsafe void WndEndModalState(CWnd* self) {
        EnableWindow(*(HWND__**)((nint)self + 32), 1);
    }

    /// <summary>
    /// The template ID is narrowed to 16 bits before the resource lookup. IDs such as 132 from
    /// FullScreenCreate pass through unchanged, while anything above 65535 would lose its high
    /// bits.
    /// </summary>
    internal static unsafe int DialogCreate(CDialog* self, uint nIDTemplate, CWnd* pParentWnd) {
        return DialogCreateFromResource(self, (ushort)nIDTemplate, pParentWnd);
    }

    /// <summary>
    /// Appends pszSrc to the terminated string in pszDest, whose whole buffer is cchDest
    /// characters. Returns 0 on success. It returns the first negative code when the size is zero,
    /// above 2147483647, or the buffer holds no terminator, and the second negative code when the
    /// text was cut short. Example: cchDest 8, pszDest "abc", pszSrc "defgh": destLength is 3 and
    /// available is 5. All five characters copy and available reaches 0, so the last one is
    /// overwritten by the terminator, leaving "abcdefg" and the truncation code.
    /// </summary>
    internal static unsafe int StringCchCatA(sbyte* pszDest, uint cchDest, sbyte* pszSrc) {
        int result = 0;

        if (cchDest == 0u || cchDest > 2147483647u) {
            result = -2147024809;
        }

        uint destLength = 0u;

        if (result >= 0) {
            uint remaining = cchDest;
            sbyte* end = pszDest;

            // Scans for the existing terminator, but never past cchDest characters. Running out of
            // room here means pszDest was not terminated inside its buffer, which is reported with
            // the bad-argument code.
            while (remaining != 0u && *end != 0) {
                end++;
                remaining -= 1u;
            }

            if (remaining != 0u) {
                destLength = cchDest - remaining;
            } else {
                result = -2147024809;
            }
        }

        if (result >= 0) {
            uint available = cchDest - destLength;
            sbyte* dest = pszDest + (int)destLength;
            sbyte* src = pszSrc;
            // STRSAFE_MAX_CCH, an upper bound on the copy.
            uint maxCopy = 2147483647u;
            int copyResult = 0;

            // Copies until the source ends or the room left after the existing text is used up;
            // maxCopy only matters for buffers near the size limit.
            while (available != 0u && maxCopy != 0u && *src != 0) {
                *dest = *src;
                dest++;
                src++;
                available -= 1u;
                maxCopy -= 1u;
            }

            // No room was left for the terminator, so the step back places it on the last copied
            // character: the result stays terminated but truncated.
            if (available == 0u) {
                dest--;
                copyResult = -2147024774;
            }

            *dest = 0;
            result = copyResult;
        }

        return result;
    }

    /// <summary>
    /// Only the size is checked: zero or anything above cchMax gets the bad-argument code, and the
    /// pointer itself is not examined.
    /// </summary>
    internal static unsafe int StringValidateDest(sbyte* pszDest, uint cchDest, uint cchMax) {
        int result = 0;
        if (cchDest == 0u || cchDest > cchMax) {
            result = -2147024809;
        }

        return result;
    }

    /// <summary>
    /// Formats into pszDest with at most cchDest - 1 characters and leaves a terminator at or
    /// before index cchDest - 1. cchDest must be at least 1, because cchDest - 1 is the count
    /// passed on. Example with cchDest 6: "hello" returns 5, equal to maxLength, so the terminator
    /// goes at index 5 and the call succeeds with length 5. "hello!" does not fit, so _vsnprintf
    /// reports a negative count, the text is cut to "hello", and the truncation code is returned
    /// with length 5.
    /// </summary>
    internal static unsafe int StringVPrintfWorker(sbyte* pszDest, uint cchDest, uint* pcchNewDestLength, sbyte* pszFormat, sbyte* argList) {
        int result = 0;
        uint maxLength = cchDest - 1u;
        int written = _vsnprintf(pszDest, maxLength, pszFormat, argList);
        uint newLength;
        if (written >= 0 && (uint)written <= maxLength) {
            // When the output exactly fills maxLength characters, _vsnprintf adds no terminator
            // itself, so one is placed at the end here.
            if ((uint)written == maxLength) {
                *(pszDest + (int)maxLength) = 0;
                newLength = maxLength;
            } else {
                newLength = (uint)written;
            }
        } else {
            *(pszDest + (int)maxLength) = 0;
            newLength = maxLength;
            result = -2147024774;
        }

        // The new length is reported only when the caller passed a pointer for it; on truncation
        // it is maxLength.
        if (pcchNewDestLength != null) {
            *pcchNewDestLength = newLength;
        }

        return result;
    }

    internal static int Is64BitWindows() {
        return 0;
    }

    /// <summary>
    /// The dialog classes in this file all return whatever DialogGetThisClass returns, so they
    /// share one runtime class.
    /// </summary>
    internal static unsafe CRuntimeClass* AbtGetRuntimeClass() {
        return DialogGetThisClass();
    }

    internal static unsafe void AbtDoDataExchange(CABT* self, CDataExchange* pDX) {
        // Binds dialog control 1070 to the control object embedded at offset 116 of the dialog.
        DDX_Control(pDX, 1070, (CWnd*)((nint)self + 116));
    }

    /// <summary>
    /// SM_DIGITIZER (94). Mask 0xC0 tests the NID_READY and NID_MULTI_INPUT bits.
    /// </summary>
    internal static bool EsTouch() {
        return (GetSystemMetrics(94) & 192) != 0;
    }

    internal static unsafe void AbtIgnoredHandler(CABT* self) {
    }

    internal static unsafe void AbtIgnoredHandler2(CABT* self) {
    }

    internal static unsafe int WndPostMessage(CWnd* self, uint message, uint wParam, int lParam) {
        // PostMessageA queues the message for the window's handle at offset 32 and returns at once
        // with its nonzero-on-success result.
        return PostMessageA(*(HWND__**)((nint)self + 32), message, wParam, lParam);
    }

    internal static unsafe int WndMessageBox(CWnd* self, sbyte* lpszText, sbyte* lpszCaption, uint nType) {
        return WndMessageBoxA(self, lpszText, lpszCaption, nType);
    }

    internal static unsafe int ButtonGetCheck(CButton* self) {
        // Sends BM_GETCHECK (240) to the button and returns the check state the control reports.
        return SendMessageA(*(HWND__**)((nint)self + 32), 240u, 0u, 0);
    }

    internal static unsafe int ListGetItemCount(CListCtrl* self) {
        // LVM_GETITEMCOUNT (4100) returns the number of rows in the list.
        return SendMessageA(*(HWND__**)((nint)self + 32), 4100u, 0u, 0);
    }

    /// <summary>
    /// A POSITION here is a row index plus one, so a null POSITION means no more rows. The row
    /// encoded in pos is returned, and pos is advanced with LVM_GETNEXTITEM (4108), searching from
    /// that row for the next selected one. Example: pos 3 gives index 2. If row 5 is the next
    /// selected row, pos becomes 6. If none is, the message returns -1 and pos becomes 0, which
    /// ends the caller's loop.
    /// </summary>
    internal static unsafe int ListGetNextSelectedItem(CListCtrl* self, __POSITION** pos) {
        int index = *(int*)pos - 1;
        *(int*)pos = SendMessageA(*(HWND__**)((nint)self + 32), 4108u, (uint)index, 2) + 1;
        return index;
    }

    /// <summary>
    /// Copies pszSrc into a buffer of cbDest bytes, that is cbDest / 2 UTF-16 characters, leaving
    /// it terminated. Example: cbDest 10 gives cchDest 5. Copying "abcdef" fills all five slots and
    /// remaining reaches 0, so the step back puts the terminator on the fifth slot, leaving "abcd"
    /// and the truncation code. An odd cbDest loses its last byte, and cbDest below 2 gives cchDest
    /// 0 and the bad-argument code.
    /// </summary>
    internal static unsafe int StringCbCopyW(char* pszDest, uint cbDest, char* pszSrc) {
        uint cchDest = cbDest >> 1;
        int result = 0;

        if (cchDest == 0u || cchDest > 2147483647u) {
            result = -2147024809;
        }

        if (result >= 0) {
            uint remaining = cchDest;
            char* dest = pszDest;
            char* src = pszSrc;
            // limit + remaining equals 2147483646 minus the characters copied so far, so this term
            // only caps a copy at that many characters; for any accepted cchDest, remaining runs
            // out first.
            uint limit = 2147483646u - cchDest;
            int copyResult = 0;

            while (remaining != 0u && limit + remaining != 0u && *src != 0) {
                *dest = *src;
                dest++;
                src++;
                remaining -= 1u;
            }

            if (remaining == 0u) {
                dest--;
                copyResult = -2147024774;
            }

            *dest = (char)0;
            result = copyResult;
        }

        return result;
    }

    internal static unsafe CRuntimeClass* BlueToothGetRuntimeClass() {
        return DialogGetThisClass();
    }

    internal static unsafe void BlueToothDoDataExchange(CBlueTooth* self, CDataExchange* pDX) {
        // Binds six controls. The list 1019 at offset 288 is the one whose clicks reach
        // BlueToothOnListClick, which passes that same offset on to BlueToothMarkSelected.
        DDX_Control(pDX, 1065, (CWnd*)((nint)self + 120));
        DDX_Control(pDX, 1036, (CWnd*)((nint)self + 204));
        DDX_Control(pDX, 1019, (CWnd*)((nint)self + 288));
        DDX_Control(pDX, 1072, (CWnd*)((nint)self + 376));
        DDX_Control(pDX, 1091, (CWnd*)((nint)self + 464));
        DDX_Control(pDX, 1073, (CWnd*)((nint)self + 548));
    }

    internal static unsafe AFX_MSGMAP* BlueToothGetMessageMap(CBlueTooth* self) {
        return BlueToothGetThisMessageMap();
    }

    /// <summary>
    /// Returns true only when bits 12, 11, 10, 9 and 8 of val match the five flags in that order;
    /// other bits of val are ignored. Each power of two is built by squaring and multiplying in
    /// float, and (2^n | val) == val holds exactly when bit n is set. Example: 12 is 1100 in
    /// binary, so the factor squares to 4 and then 16, and the set bits multiply 16 by 256 to give
    /// 4096. val 0x1500 has bits 12, 10 and 8 set, so it matches true, false, true, false, true.
    /// </summary>
    internal static bool EntraEnMayorDevice(uint val, bool bit12, bool bit11, bool bit10, bool bit9, bool bit8) {
        uint exponent = 12u;
        float power12 = 1f;
        float factor12 = 2f;
        while (true) {
            if ((exponent & 1) != 0) {
                power12 *= factor12;
            }

            exponent >>= 1;
            if (exponent == 0u) {
                break;
            }

            factor12 *= factor12;
        }

        // set12 is 1 when OR-ing the bit leaves val unchanged, meaning the bit was already set. It
        // is compared with the flag taken as 1 or 0, and any mismatch falls through to the final
        // false.
        sbyte set12 = (((uint)(int)power12 | val) != val) ? ((sbyte)0) : ((sbyte)1);

        if (set12 == (bit12 ? 1 : 0)) {
            exponent = 11u;
            float power11 = 1f;
            float factor11 = 2f;
            while (true) {
                if ((exponent & 1) != 0) {
                    power11 *= factor11;
                }

                exponent >>= 1;
                if (exponent == 0u) {
                    break;
                }

                factor11 *= factor11;
            }

            sbyte set11 = (((uint)(int)power11 | val) != val) ? ((sbyte)0) : ((sbyte)1);

            if (set11 == (bit11 ? 1 : 0)) {
                exponent = 10u;
                float power10 = 1f;
                float factor10 = 2f;
                while (true) {
                    if ((exponent & 1) != 0) {
                        power10 *= factor10;
                    }

                    exponent >>= 1;
                    if (exponent == 0u) {
                        break;
                    }

                    factor10 *= factor10;
                }

                sbyte set10 = (((uint)(int)power10 | val) != val) ? ((sbyte)0) : ((sbyte)1);

                if (set10 == (bit10 ? 1 : 0)) {
                    exponent = 9u;
                    float power9 = 1f;
                    float factor9 = 2f;
                    while (true) {
                        if ((exponent & 1) != 0) {
                            power9 *= factor9;
                        }

                        exponent >>= 1;
                        if (exponent == 0u) {
                            break;
                        }

                        factor9 *= factor9;
                    }

                    sbyte set9 = (((uint)(int)power9 | val) != val) ? ((sbyte)0) : ((sbyte)1);

                    if (set9 == (bit9 ? 1 : 0)) {
                        exponent = 8u;
                        float power8 = 1f;
                        float factor8 = 2f;
                        while (true) {
                            if ((exponent & 1) != 0) {
                                power8 *= factor8;
                            }

                            exponent >>= 1;
                            if (exponent == 0u) {
                                break;
                            }

                            factor8 *= factor8;
                        }

                        sbyte set8 = (((uint)(int)power8 | val) != val) ? ((sbyte)0) : ((sbyte)1);
                        if (set8 == (bit8 ? 1 : 0)) {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Same test as EntraEnMayorDevice, for bits 7 down to 2. All six must match their flags, and
    /// bits 0, 1 and 8 upward are ignored. Example: val 12 has only bits 3 and 2 set among these,
    /// so it matches false, false, false, false, true, true. With bit4 true instead, it returns
    /// false after the fourth comparison.
    /// </summary>
    internal static bool EntraEnMinorDevice(uint val, bool bit7, bool bit6, bool bit5, bool bit4, bool bit3, bool bit2) {
        uint exponent = 7u;
        float power7 = 1f;
        float factor7 = 2f;
        while (true) {
            if ((exponent & 1) != 0) {
                power7 *= factor7;
            }

            exponent >>= 1;
            if (exponent == 0u) {
                break;
            }

            factor7 *= factor7;
        }

        sbyte set7 = (((uint)(int)power7 | val) != val) ? ((sbyte)0) : ((sbyte)1);

        if (set7 == (bit7 ? 1 : 0)) {
            exponent = 6u;
            float power6 = 1f;
            float factor6 = 2f;
            while (true) {
                if ((exponent & 1) != 0) {
                    power6 *= factor6;
                }

                exponent >>= 1;
                if (exponent == 0u) {
                    break;
                }

                factor6 *= factor6;
            }

            sbyte set6 = (((uint)(int)power6 | val) != val) ? ((sbyte)0) : ((sbyte)1);

            if (set6 == (bit6 ? 1 : 0)) {
                exponent = 5u;
                float power5 = 1f;
                float factor5 = 2f;
                while (true) {
                    if ((exponent & 1) != 0) {
                        power5 *= factor5;
                    }

                    exponent >>= 1;
                    if (exponent == 0u) {
                        break;
                    }

                    factor5 *= factor5;
                }

                sbyte set5 = (((uint)(int)power5 | val) != val) ? ((sbyte)0) : ((sbyte)1);

                if (set5 == (bit5 ? 1 : 0)) {
                    exponent = 4u;
                    float power4 = 1f;
                    float factor4 = 2f;
                    while (true) {
                        if ((exponent & 1) != 0) {
                            power4 *= factor4;
                        }

                        exponent >>= 1;
                        if (exponent == 0u) {
                            break;
                        }

                        factor4 *= factor4;
                    }

                    sbyte set4 = (((uint)(int)power4 | val) != val) ? ((sbyte)0) : ((sbyte)1);

                    if (set4 == (bit4 ? 1 : 0)) {
                        exponent = 3u;
                        float power3 = 1f;
                        float factor3 = 2f;
                        while (true) {
                            if ((exponent & 1) != 0) {
                                power3 *= factor3;
                            }

                            exponent >>= 1;
                            if (exponent == 0u) {
                                break;
                            }

                            factor3 *= factor3;
                        }

                        sbyte set3 = (((uint)(int)power3 | val) != val) ? ((sbyte)0) : ((sbyte)1);

                        if (set3 == (bit3 ? 1 : 0)) {
                            exponent = 2u;
                            float power2 = 1f;
                            float factor2 = 2f;
                            while (true) {
                                if ((exponent & 1) != 0) {
                                    power2 *= factor2;
                                }

                                exponent >>= 1;
                                if (exponent == 0u) {
                                    break;
                                }

                                factor2 *= factor2;
                            }

                            sbyte set2 = (((uint)(int)power2 | val) != val) ? ((sbyte)0) : ((sbyte)1);
                            if (set2 == (bit2 ? 1 : 0)) {
                                return true;
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    internal static unsafe void BlueToothOnDestroy(CBlueTooth* self) {
        // Teardown runs after the base WM_DESTROY handling. The shared Salir flag is raised and
        // timer 5 of this window is stopped. Then every node of the device list is deleted, and
        // the process whose handle is in ProcesoBT is terminated with exit code 0.
        WndOnDestroy((CWnd*)self);
        Salir = true;
        KillTimer(*(HWND__**)((nint)self + 32), 5u);
        BlueToothFreeDevices(self);
        TerminateProcess(ProcesoBT, 0u);
    }

    /// <summary>
    /// Walks the device list from offset 116 and returns 1 as soon as a node has byte 13 set, that
    /// is, a node BlueToothMarkSelected marked for a selected row. An empty list or no marked node
    /// gives 0.
    /// </summary>
    internal static unsafe int BlueToothHasMajorDevice(CBlueTooth* self) {
        BTDevices* device = *(BTDevices**)((nint)self + 116);
        while (device != null) {
            if (*(byte*)((nint)device + 13) != 0) {
                return 1;
            }

            device = *(BTDevices**)((nint)device + 28);
        }

        return 0;
    }

    internal static unsafe void BlueToothOnListClick(CBlueTooth* self, tagNMHDR* pNMHDR, int* pResult) {
        *pResult = 0;
        BlueToothMarkSelected(self, (CListCtrl*)((nint)self + 288), true);
    }

    internal static unsafe void GdiplusFree(void* in_pVoid) {
        GdipFree(in_pVoid);
    }

    /// <summary>
    /// The first int of the Graphics object is its native handle. A failing GDI+ call also stores
    /// its status at offset 4 as the object's last error, while Ok leaves the previous value there.
    /// The wrappers below follow the same pattern.
    /// </summary>
    internal static unsafe Gdiplus.Status GraphicsSetInterpolationMode(Gdiplus.Graphics* self, Gdiplus.InterpolationMode interpolationMode) {
        Gdiplus.Status status = GdipSetInterpolationMode(*(int*)self, interpolationMode);
        if (status != Gdiplus.Status.Ok) {
            *(int*)((nint)self + 4) = (int)status;
        }

        return status;
    }

    internal static unsafe Gdiplus.Status GraphicsSetSmoothingMode(Gdiplus.Graphics* self, Gdiplus.SmoothingMode smoothingMode) {
        Gdiplus.Status status = GdipSetSmoothingMode(*(int*)self, smoothingMode);
        if (status != Gdiplus.Status.Ok) {
            *(int*)((nint)self + 4) = (int)status;
        }

        return status;
    }

    internal static unsafe Gdiplus.Status GraphicsDrawImage(Gdiplus.Graphics* self, Gdiplus.Image* image, int x, int y, int width, int height) {
        Gdiplus.GpImage* nativeImage;
        // The native image is read from offset 4 of the Image wrapper. A null image passes a null
        // native pointer, and GDI+ decides what status that yields.
        if (image != null) {
            nativeImage = *(Gdiplus.GpImage**)((nint)image + 4);
        } else {
            nativeImage = null;
        }

        Gdiplus.Status status = GdipDrawImageRectI(*(int*)self, nativeImage, x, y, width, height);
        if (status != Gdiplus.Status.Ok) {
            *(int*)((nint)self + 4) = (int)status;
        }

        return status;
    }

    /// <summary>
    /// For Bitmap wrappers the native bitmap is at offset 4 and the last status at offset 8. The
    /// background colour is passed as its packed 32-bit value.
    /// </summary>
    internal static unsafe Gdiplus.Status BitmapGetHBITMAP(Gdiplus.Bitmap* self, Gdiplus.Color* colorBackground, HBITMAP__** hbmReturn) {
        Gdiplus.Status status = GdipCreateHBITMAPFromBitmap(*(int*)((nint)self + 4), hbmReturn, *(uint*)colorBackground);
        if (status != Gdiplus.Status.Ok) {
            *(int*)((nint)self + 8) = (int)status;
        }

        return status;
    }

    internal static unsafe Gdiplus.Status BitmapGetHICON(Gdiplus.Bitmap* self, HICON__** hicon) {
        Gdiplus.Status status = GdipCreateHICONFromBitmap(*(int*)((nint)self + 4), hicon);
        if (status != Gdiplus.Status.Ok) {
            *(int*)((nint)self + 8) = (int)status;
        }

        return status;
    }

    internal static unsafe CRuntimeClass* FotoGetRuntimeClass() {
        return WndGetThisClass();
    }

    internal static unsafe AFX_MSGMAP* FotoGetMessageMap(CFoto* self) {
        return FotoGetThisMessageMap();
    }

    /// <summary>
    /// Frees the GDI+ image at offset 896 and the two GDI bitmaps at 884 and 888, zeroing each
    /// pointer so a later pass skips it. It then passes the token at 892 to GdiplusShutdown. The
    /// image goes first, since GDI+ objects must be deleted while the library is still running.
    /// </summary>
    internal static unsafe void FotoRelease(CFoto* self) {
        uint image = (uint)(*(int*)((nint)self + 896));
        if (image != 0u) {
            delete(image);
            *(int*)((nint)self + 896) = 0;
        }

        uint firstBitmap = (uint)(*(int*)((nint)self + 884));
        if (firstBitmap != 0u) {
            DeleteObject(firstBitmap);
            *(int*)((nint)self + 884) = 0;
        }

        uint secondBitmap = (uint)(*(int*)((nint)self + 888));
        if (secondBitmap != 0u) {
            DeleteObject(secondBitmap);
            *(int*)((nint)self + 888) = 0;
        }

        GdiplusShutdown((uint)(*(int*)((nint)self + 892)));
    }

    /// <summary>
    /// Same release sequence as FotoRelease, run after the base WM_DESTROY handling of the window.
    /// </summary>
    internal static unsafe void FotoOnDestroy(CFoto* self) {
        WndOnDestroy((CWnd*)self);
        uint image = (uint)(*(int*)((nint)self + 896));
        if (image != 0u) {
            delete(image);
            *(int*)((nint)self + 896) = 0;
        }

        uint firstBitmap = (uint)(*(int*)((nint)self + 884));
        if (firstBitmap != 0u) {
            DeleteObject(firstBitmap);
            *(int*)((nint)self + 884) = 0;
        }

        uint secondBitmap = (uint)(*(int*)((nint)self + 888));
        if (secondBitmap != 0u) {
            DeleteObject(secondBitmap);
            *(int*)((nint)self + 888) = 0;
        }

        GdiplusShutdown((uint)(*(int*)((nint)self + 892)));
    }

    internal static unsafe sbyte* strstr(sbyte* _Str, sbyte* _SubStr) {
        return CrtStrstr(_Str, _SubStr);
    }

    internal static unsafe CRuntimeClass* FullScreenGetRuntimeClass() {
        return DialogGetThisClass();
    }

    /// <summary>
    /// Window-enumeration callback that returns 1, so enumeration goes on over every window. Each
    /// visible window gets WM_CLOSE (16) posted. The exception is when SoloUna is set and
    /// ScreenCerrada is already true: then only the first visible window met since ScreenCerrada
    /// was last false is closed.
    /// </summary>
    internal static unsafe int KillScreenSaverFunc(HWND__* hwnd, int lParam) {
        if (IsWindowVisible(hwnd) != 0) {
            if (!ScreenCerrada || !SoloUna) {
                PostMessageA(hwnd, 16u, 0u, 0);
                ScreenCerrada = true;
            }
        }

        return 1;
    }

    internal static unsafe void FullScreenDoDataExchange(CFullScreen* self, CDataExchange* pDX) {
        // The picture control 1044 is bound to the CFoto object embedded at offset 116, which
        // FullScreenOnDestroy later releases through FotoRelease.
        DDX_Control(pDX, 1044, (CWnd*)((nint)self + 116));
        DDX_Control(pDX, 1072, (CWnd*)((nint)self + 2188));
        DDX_Control(pDX, 1089, (CWnd*)((nint)self + 2280));
        DDX_Control(pDX, 1, (CWnd*)((nint)self + 2364));
        DDX_Control(pDX, 1090, (CWnd*)((nint)self + 2448));
    }

    internal static unsafe AFX_MSGMAP* FullScreenGetMessageMap(CFullScreen* self) {
        return FullScreenGetThisMessageMap();
    }

    internal static unsafe int FullScreenOnUserMessage(CFullScreen* self, uint wp, int lp) {
        // A WM_USER message, like a mouse move or click, destroys CPrin and with it all
        // full-screen views; 0 is returned as the message result.
        WndDestroyWindow(CPrin);
        return 0;
    }

    internal static unsafe void FullScreenOnStopTimer(CFullScreen* self) {
        // Bound to WM_CLOSE: timer 14 is stopped before the default close processing runs.
        KillTimer(*(HWND__**)((nint)self + 32), 14u);
        WndDefault((CWnd*)self);
    }

    /// <summary>
    /// Splits off the text before the first occurrence of divisoresx: param receives it, and
    /// origenx is overwritten with what follows the divider. If the divider does not occur, param
    /// receives all of origenx and origenx is left empty. An empty origenx stays so, and param is
    /// only cleared. param must be able to hold origenx. Example: origenx "a=b=c" with divider "="
    /// gives headLength 1 and param "a". Then 3 characters are copied from offset 2, so origenx
    /// becomes "b=c".
    /// </summary>
    internal static unsafe void DameParam(sbyte* origenx, sbyte* divisoresx, sbyte* param, int CaseSensitive) {
        sbyte* end = origenx;
        while (*end != 0) {
            end++;
        }

        // Four work buffers are allocated, each 20 characters beyond the string it will hold:
        // copies of source and divider for the search, plus head and rest.
        sbyte* source = (sbyte*)OperatorNew((uint)(end - origenx + 20));

        end = divisoresx;
        while (*end != 0) {
            end++;
        }

        sbyte* divisor = (sbyte*)OperatorNew((uint)(end - divisoresx + 20));

        end = origenx;
        while (*end != 0) {
            end++;
        }

        sbyte* rest = (sbyte*)OperatorNew((uint)(end - origenx + 20));

        end = origenx;
        while (*end != 0) {
            end++;
        }

        sbyte* head = (sbyte*)OperatorNew((uint)(end - origenx + 20));

        sbyte* cursor = source;
        while (*cursor != 0) {
            *cursor = 0;
            cursor++;
        }

        cursor = divisor;
        while (*cursor != 0) {
            *cursor = 0;
            cursor++;
        }

        sbyte* from = origenx;
        sbyte* to = source;
        sbyte character;
        do {
            character = *from;
            *to = character;
            from++;
            to++;
        } while (character != 0);

        from = divisoresx;
        to = divisor;
        do {
            character = *from;
            *to = character;
            from++;
            to++;
        } while (character != 0);

        // For a case-insensitive search, both copies are upper-cased. Positions found in the copy
        // are then applied to origenx itself, so param and origenx keep their original case.
        if (CaseSensitive == 0) {
            strupr(source);
            strupr(divisor);
        }

        cursor = rest;
        while (*cursor != 0) {
            *cursor = 0;
            cursor++;
        }

        cursor = head;
        while (*cursor != 0) {
            *cursor = 0;
            cursor++;
        }

        cursor = param;
        while (*cursor != 0) {
            *cursor = 0;
            cursor++;
        }

        end = source;
        while (*end != 0) {
            end++;
        }

        // An empty origenx skips all splitting.
        if (end - source >= 1) {
            // An empty divider matches at offset 0: param becomes empty and origenx is copied back
            // unchanged.
            sbyte* found = strstr(source, divisor);
            if (found != null) {
                int headLength = (int)(found - source);
                Copia(origenx, head, 0, headLength);
                *(head + headLength) = 0;

                cursor = param;
                while (*cursor != 0) {
                    *cursor = 0;
                    cursor++;
                }

                from = head;
                to = param;
                do {
                    character = *from;
                    *to = character;
                    from++;
                    to++;
                } while (character != 0);

                end = source;
                while (*end != 0) {
                    end++;
                }

                long sourceLength = end - source;

                end = divisor;
                while (*end != 0) {
                    end++;
                }

                long divisorLength = end - divisor;

                // The rest starts after head and divider, and its length is the full length minus
                // both, e.g. 5 - 1 - 1 = 3 for "a=b=c".
                Copia(origenx, rest, (int)(divisorLength + headLength), (int)(sourceLength - divisorLength - headLength));
                *(rest + (sourceLength - divisorLength - headLength)) = 0;

                cursor = origenx;
                while (*cursor != 0) {
                    *cursor = 0;
                    cursor++;
                }

                from = rest;
                to = origenx;
                do {
                    character = *from;
                    *to = character;
                    from++;
                    to++;
                } while (character != 0);
            } else {
                cursor = param;
                while (*cursor != 0) {
                    *cursor = 0;
                    cursor++;
                }

                from = origenx;
                to = param;
                do {
                    character = *from;
                    *to = character;
                    from++;
                    to++;
                } while (character != 0);

                cursor = origenx;
                while (*cursor != 0) {
                    *cursor = 0;
                    cursor++;
                }
            }
        }

        // The four work buffers are released on every path; only param and origenx carry the
        // result out.
        delete(source);
        delete(divisor);
        delete(head);
        delete(rest);
    }

    internal static unsafe void FullScreenOnCommand(CFullScreen* self) {
        WndDestroyWindow(CPrin);
    }

    internal static unsafe void FullScreenOnDestroy(CFullScreen* self) {
        // Stops timers 14 and 8 of this window and releases the picture resources of the embedded
        // CFoto. It then clears byte 400 of the main dialog, so the full-screen show no longer
        // counts as on.
        WndOnDestroy((CWnd*)self);
        KillTimer(*(HWND__**)((nint)self + 32), 14u);
        KillTimer(*(HWND__**)((nint)self + 32), 8u);
        FotoRelease((CFoto*)((nint)self + 116));
        *(sbyte*)((nint)Main + 400) = 0;
    }

    /// <summary>
    /// The monitor handle and monitor number are stored at offsets 1068 and 2132 before the dialog
    /// is created from template 132, so code run during creation can already read them.
    /// </summary>
    internal static unsafe int FullScreenCreate(CFullScreen* self, CWnd* pParentWnd, HMONITOR__* hmo, int NumMonitor) {
        *(HMONITOR__**)((nint)self + 1068) = hmo;
        *(int*)((nint)self + 2132) = NumMonitor;
        return DialogCreate((CDialog*)self, 132u, pParentWnd);
    }

    internal static unsafe int FullScreenForwardMessage(CFullScreen* self, uint message, uint wParam, int lParam) {
        // Passes the message straight to the default window procedure, bypassing this class's
        // message map.
        return WndDefWindowProcA((CWnd*)self, message, wParam, lParam);
    }

    internal static unsafe void FullScreenOnMouseEvent(CFullScreen* self, uint nFlags, CPoint point) {
        // Mapped to both WM_MOUSEMOVE and WM_LBUTTONDOWN, so moving or clicking the mouse over any
        // view ends the show.
        WndDestroyWindow(CPrin);
    }

    internal static unsafe CRuntimeClass* ListDevicesGetRuntimeClass() {
        return DialogGetThisClass();
    }

    internal static unsafe void ListDevicesDoDataExchange(CListDevices* self, CDataExchange* pDX) {
        // The list 1036 at offset 116 is filled by ListDevicesOnTimer. The button with ID 1 at
        // offset 200 is enabled and disabled by ListDevicesOnSelectionChanged.
        DDX_Control(pDX, 1036, (CWnd*)((nint)self + 116));
        DDX_Control(pDX, 1, (CWnd*)((nint)self + 200));
    }

    internal static unsafe AFX_MSGMAP* ListDevicesGetMessageMap(CListDevices* self) {
        return ListDevicesGetThisMessageMap();
    }

    internal static unsafe void ListDevicesOnTimer(CListDevices* self, uint nIDEvent) {
        // Timer 34 fires once: it is killed before the device list is filled, so the list is
        // filled a single time. Other timer IDs only reach WndDefault.
        if (nIDEvent == 34) {
            KillTimer(*(HWND__**)((nint)self + 32), 34u);
            AgregaDevicesLista((CListCtrl*)((nint)self + 116));
        }

        WndDefault((CWnd*)self);
    }

    internal static unsafe void ListDevicesOnSelectionChanged(CListDevices* self, tagNMHDR* pNMHDR, int* pResult) {
        // Offset 148 is the window handle of the list at 116 (116 + 32). LVM_GETSELECTEDCOUNT
        // (4146) gives the number of selected rows, and the button is enabled only while at least
        // one row is selected.
        int hasSelection = SendMessageA(*(HWND__**)((nint)self + 148), 4146u, 0u, 0) != 0 ? 1 : 0;
        WndEnableWindow((CWnd*)((nint)self + 200), hasSelection);
        *pResult = 0;
    }

    internal static unsafe CRuntimeClass* LoginGetRuntimeClass() {
        return DialogGetThisClass();
    }

    internal static unsafe void LoginDoDataExchange(CLogin* self, CDataExchange* pDX) {
        DDX_Control(pDX, 1048, (CWnd*)((nint)self + 116));
    }

    internal static unsafe AFX_MSGMAP* LoginGetMessageMap(CLogin* self) {
        return LoginGetThisMessageMap();
    }

    internal static unsafe void LoginIgnoredHandler(CLogin* self) {
    }

    internal static unsafe void LoginOnTimer(CLogin* self, uint nIDEvent) {
        // The timer ID is stored at offset 228. The flag at 232 chooses between LoginEndModeless
        // and DialogEndDialog with 0, the same choice as in LoginOnClose.
        if ((int)nIDEvent == *(int*)((nint)self + 228)) {
            if (*(byte*)((nint)self + 232) != 0) {
                LoginEndModeless(self);
            } else {
                DialogEndDialog((CDialog*)self, 0);
            }
        }

        WndDefault((CWnd*)self);
    }

    internal static unsafe void LoginOnDestroy(CLogin* self) {
        WndOnDestroy((CWnd*)self);
        // The timer is killed only when an ID above 0 was stored. The field is then zeroed, so a
        // later destroy does not kill it again.
        int timerId = *(int*)((nint)self + 228);
        if (timerId > 0) {
            KillTimer(*(HWND__**)((nint)self + 32), (uint)timerId);
            *(int*)((nint)self + 228) = 0;
        }
    }

    internal static unsafe void LoginOnLButtonUp(CLogin* self, uint nFlags, CPoint point) {
        *(sbyte*)((nint)self + 208) = 0;
        ReleaseCapture();
        WndDefault((CWnd*)self);
    }

    internal static unsafe void LoginOnClose(CLogin* self) {
        // Closing makes the same choice as the timer: it destroys the window when running without
        // a modal loop, and otherwise ends the modal dialog with result 0.
        if (*(byte*)((nint)self + 232) != 0) {
            LoginEndModeless(self);
        } else {
            DialogEndDialog((CDialog*)self, 0);
        }
    }

    internal static unsafe void OperatorDelete(void* p) {
        delete(p);
    }

    internal static unsafe CRuntimeClass* MainGetRuntimeClass() {
        return DialogGetThisClass();
    }

    internal static unsafe void MainDoDataExchange(CMain* self, CDataExchange* pDX) {
        // Binds the three controls 1052, 1037 and 1042 to the objects at offsets 144, 228 and 312.
        DDX_Control(pDX, 1052, (CWnd*)((nint)self + 144));
        DDX_Control(pDX, 1037, (CWnd*)((nint)self + 228));
        DDX_Control(pDX, 1042, (CWnd*)((nint)self + 312));
    }

    internal static unsafe AFX_MSGMAP* MainGetMessageMap(CMain* self) {
        return MainGetThisMessageMap();
    }

    /// <summary>
    /// Set after KillScreenSaverFunc posts WM_CLOSE; together with SoloUna it limits the closing to
    /// one visible window.
    /// </summary>
    internal static bool ScreenCerrada;

    /// <summary>
    /// When true, KillScreenSaverFunc closes no further window once ScreenCerrada is set.
    /// </summary>
    internal static bool SoloUna;

    /// <summary>
    /// Raised by BlueToothOnDestroy before the device list is freed.
    /// </summary>
    internal static bool Salir;

    /// <summary>
    /// Handle of the Bluetooth helper process, ended when the Bluetooth dialog is destroyed.
    /// </summary>
    internal static unsafe void* ProcesoBT;

    /// <summary>
    /// The main dialog. Its byte 400 is set while the full-screen show is on.
    /// </summary>
    internal static unsafe CMain* Main;

    /// <summary>
    /// The full-screen view of the primary monitor. The views of the other monitors are created with
    /// it as parent, so destroying it ends the whole show.
    /// </summary>
    internal static unsafe CWnd* CPrin;

    /// <summary>
    /// Each map pointer stays null until its GetThisMessageMap first runs, then holds the map built
    /// there.
    /// </summary>
    private static unsafe AFX_MSGMAP* blueToothMessageMap;

    private static unsafe AFX_MSGMAP* fotoMessageMap;

    private static unsafe AFX_MSGMAP* fullScreenMessageMap;

    private static unsafe AFX_MSGMAP* listDevicesMessageMap;

    private static unsafe AFX_MSGMAP* loginMessageMap;

    private static unsafe AFX_MSGMAP* mainMessageMap;

    /// <summary>
    /// Copies cuantos characters from origen + desde to destino. No terminator is written.
    /// </summary>
    internal static unsafe void Copia(sbyte* origen, sbyte* destino, int desde, int cuantos) {
        // The caller supplies the room: cuantos characters are written from destino onward, and a
        // zero or negative count writes nothing.
        sbyte* from = origen + desde;
        while (cuantos > 0) {
            *destino = *from;
            destino++;
            from++;
            cuantos--;
        }
    }

    /// <summary>
    /// Adds one row per Bluetooth device the radio finds, with the device name as its text.
    /// LVM_INSERTITEMW (4173) with LVIF_TEXT (1). When no device is found the list stays empty.
    /// </summary>
    internal static unsafe void AgregaDevicesLista(CListCtrl* lista) {
        // The search asks for remembered and unknown devices and starts a new inquiry, with a
        // timeout multiplier of 2.
        BLUETOOTH_DEVICE_SEARCH_PARAMS searchParams = default;
        searchParams.dwSize = (uint)sizeof(BLUETOOTH_DEVICE_SEARCH_PARAMS);
        searchParams.fReturnRemembered = 1;
        searchParams.fReturnUnknown = 1;
        searchParams.fIssueInquiry = 1;
        searchParams.cTimeoutMultiplier = 2;

        BLUETOOTH_DEVICE_INFO deviceInfo = default;
        deviceInfo.dwSize = (uint)sizeof(BLUETOOTH_DEVICE_INFO);

        void* search = BluetoothFindFirstDevice(&searchParams, &deviceInfo);
        // A null search handle means no device was returned, so nothing is added and there is no
        // handle to close.
        if (search == null) {
            return;
        }

        int row = 0;
        // A do-while is used because BluetoothFindFirstDevice already filled deviceInfo with the
        // first device. Rows are inserted at increasing indices, so each follows the previous one.
        do {
            LVITEMW item = default;
            item.mask = 1u;
            item.iItem = row;
            item.pszText = deviceInfo.szName;
            SendMessageA(*(HWND__**)((nint)lista + 32), 4173u, 0u, (nint)(&item));
            row++;
        } while (BluetoothFindNextDevice(search, &deviceInfo) != 0);

        // The search handle is closed only after BluetoothFindNextDevice has returned 0.
        BluetoothFindDeviceClose(search);
    }

    /// <summary>
    /// Frees the device list held at offset 116, following the next pointer at offset 28 of each
    /// node, and leaves null there.
    /// </summary>
    internal static unsafe void BlueToothFreeDevices(CBlueTooth* self) {
        BTDevices* device = *(BTDevices**)((nint)self + 116);
        while (device != null) {
            // The next pointer is read before the node is deleted, since the node's memory must
            // not be read afterwards.
            BTDevices* next = *(BTDevices**)((nint)device + 28);
            delete(device);
            device = next;
        }

        *(BTDevices**)((nint)self + 116) = null;
    }

    /// <summary>
    /// Copies the list's selection onto the device list: node i gets byte 13 set when row i is
    /// selected and marca is true, and cleared otherwise. The first POSITION is LVM_GETNEXTITEM
    /// (4108) from -1 with LVNI_SELECTED (2), plus 1.
    /// </summary>
    internal static unsafe void BlueToothMarkSelected(CBlueTooth* self, CListCtrl* lista, bool marca) {
        // All marks are cleared first, so with marca false the call just unmarks every node.
        BTDevices* first = *(BTDevices**)((nint)self + 116);
        BTDevices* device = first;
        while (device != null) {
            *(byte*)((nint)device + 13) = 0;
            device = *(BTDevices**)((nint)device + 28);
        }

        __POSITION* pos = (__POSITION*)(nint)(SendMessageA(*(HWND__**)((nint)lista + 32), 4108u, 4294967295u, 2) + 1);
        while (marca && pos != null) {
            int index = ListGetNextSelectedItem(lista, &pos);
            device = first;
            // Walks index nodes from the head, and a row index beyond the end of the list marks
            // nothing. Example: with rows 0 and 2 selected, pos starts at 1 and node 0 is marked.
            // pos then becomes 3 and node 2 is marked. Finally pos becomes 0, ending the loop.
            while (device != null && index > 0) {
                device = *(BTDevices**)((nint)device + 28);
                index--;
            }

            if (device != null) {
                *(byte*)((nint)device + 13) = 1;
            }
        }
    }

    /// <summary>
    /// Ends the login when it runs without a modal loop: its window is destroyed instead.
    /// </summary>
    internal static unsafe void LoginEndModeless(CLogin* self) {
        WndDestroyWindow((CWnd*)self);
    }

    /// <summary>
    /// Copies the entries into a map that ends with a zero entry.
    /// </summary>
    private static unsafe AFX_MSGMAP* BuildMessageMap(params AFX_MSGMAP_ENTRY[] entries) {
        // The table gets one slot more than there are entries, for the closing entry. A call with
        // no entries, as for CMain, still allocates that single slot.
        AFX_MSGMAP_ENTRY* table = (AFX_MSGMAP_ENTRY*)OperatorNew((uint)((entries.Length + 1) * sizeof(AFX_MSGMAP_ENTRY)));
        for (int i = 0; i < entries.Length; i++) {
            *(table + i) = entries[i];
        }

        AFX_MSGMAP* map = (AFX_MSGMAP*)OperatorNew((uint)sizeof(AFX_MSGMAP));
        map->lpEntries = table;
        return map;
    }

    /// <summary>
    /// CBlueTooth: WM_DESTROY (2), and WM_NOTIFY (78) NM_CLICK (-2) from list 1019.
    /// </summary>
    internal static unsafe AFX_MSGMAP* BlueToothGetThisMessageMap() {
        // The map is built on the first call only, and the cached pointer is returned afterwards,
        // so every caller sees the same map. NM_CLICK is stored as its unsigned 32-bit form
        // 4294967294.
        if (blueToothMessageMap == null) {
            blueToothMessageMap = BuildMessageMap(
                new AFX_MSGMAP_ENTRY { nMessage = 2u, nSig = AfxSig.vv, pfn = (delegate*<CBlueTooth*, void>)&BlueToothOnDestroy },
                new AFX_MSGMAP_ENTRY { nMessage = 78u, nCode = 4294967294u, nID = 1019u, nSig = AfxSig.notify, pfn = (delegate*<CBlueTooth*, tagNMHDR*, int*, void>)&BlueToothOnListClick });
        }

        return blueToothMessageMap;
    }

    /// <summary>
    /// CFoto: WM_DESTROY (2).
    /// </summary>
    internal static unsafe AFX_MSGMAP* FotoGetThisMessageMap() {
        if (fotoMessageMap == null) {
            fotoMessageMap = BuildMessageMap(
                new AFX_MSGMAP_ENTRY { nMessage = 2u, nSig = AfxSig.vv, pfn = (delegate*<CFoto*, void>)&FotoOnDestroy });
        }

        return fotoMessageMap;
    }

    /// <summary>
    /// CFullScreen: WM_DESTROY (2), WM_CLOSE (16), WM_USER (1024), WM_MOUSEMOVE (512) and
    /// WM_LBUTTONDOWN (513).
    /// </summary>
    internal static unsafe AFX_MSGMAP* FullScreenGetThisMessageMap() {
        if (fullScreenMessageMap == null) {
            // Both mouse entries point at the same handler. Either of them, or WM_USER, ends the
            // show by destroying CPrin.
            fullScreenMessageMap = BuildMessageMap(
                new AFX_MSGMAP_ENTRY { nMessage = 2u, nSig = AfxSig.vv, pfn = (delegate*<CFullScreen*, void>)&FullScreenOnDestroy },
                new AFX_MSGMAP_ENTRY { nMessage = 16u, nSig = AfxSig.vv, pfn = (delegate*<CFullScreen*, void>)&FullScreenOnStopTimer },
                new AFX_MSGMAP_ENTRY { nMessage = 1024u, nSig = AfxSig.lwl, pfn = (delegate*<CFullScreen*, uint, int, int>)&FullScreenOnUserMessage },
                new AFX_MSGMAP_ENTRY { nMessage = 512u, nSig = AfxSig.vwp, pfn = (delegate*<CFullScreen*, uint, CPoint, void>)&FullScreenOnMouseEvent },
                new AFX_MSGMAP_ENTRY { nMessage = 513u, nSig = AfxSig.vwp, pfn = (delegate*<CFullScreen*, uint, CPoint, void>)&FullScreenOnMouseEvent });
        }

        return fullScreenMessageMap;
    }

    /// <summary>
    /// CListDevices: WM_TIMER (275), and WM_NOTIFY (78) LVN_ITEMCHANGED (-101) from list 1036.
    /// </summary>
    internal static unsafe AFX_MSGMAP* ListDevicesGetThisMessageMap() {
        if (listDevicesMessageMap == null) {
            // LVN_ITEMCHANGED is stored as 4294967195, the unsigned 32-bit form of -101.
            listDevicesMessageMap = BuildMessageMap(
                new AFX_MSGMAP_ENTRY { nMessage = 275u, nSig = AfxSig.vw, pfn = (delegate*<CListDevices*, uint, void>)&ListDevicesOnTimer },
                new AFX_MSGMAP_ENTRY { nMessage = 78u, nCode = 4294967195u, nID = 1036u, nSig = AfxSig.notify, pfn = (delegate*<CListDevices*, tagNMHDR*, int*, void>)&ListDevicesOnSelectionChanged });
        }

        return listDevicesMessageMap;
    }

    /// <summary>
    /// CLogin: WM_TIMER (275), WM_DESTROY (2), WM_LBUTTONUP (514) and WM_CLOSE (16).
    /// </summary>
    internal static unsafe AFX_MSGMAP* LoginGetThisMessageMap() {
        if (loginMessageMap == null) {
            loginMessageMap = BuildMessageMap(
                new AFX_MSGMAP_ENTRY { nMessage = 275u, nSig = AfxSig.vw, pfn = (delegate*<CLogin*, uint, void>)&LoginOnTimer },
                new AFX_MSGMAP_ENTRY { nMessage = 2u, nSig = AfxSig.vv, pfn = (delegate*<CLogin*, void>)&LoginOnDestroy },
                new AFX_MSGMAP_ENTRY { nMessage = 514u, nSig = AfxSig.vwp, pfn = (delegate*<CLogin*, uint, CPoint, void>)&LoginOnLButtonUp },
                new AFX_MSGMAP_ENTRY { nMessage = 16u, nSig = AfxSig.vv, pfn = (delegate*<CLogin*, void>)&LoginOnClose });
        }

        return loginMessageMap;
    }

    /// <summary>
    /// CMain: no entry.
    /// </summary>
    internal static unsafe AFX_MSGMAP* MainGetThisMessageMap() {
        if (mainMessageMap == null) {
            // With no entries the map holds only the closing slot, so lookups for CMain find
            // nothing here.
            mainMessageMap = BuildMessageMap();
        }

        return mainMessageMap;
    }
}
