// Stand-in for the Windows Bluetooth API and its radio: a device search walks a table of the devices
// in range, which tests and the example fill as the radio would find them.
using System.Collections.Generic;

internal struct BLUETOOTH_DEVICE_SEARCH_PARAMS {
    internal uint dwSize;
    internal int fReturnRemembered;
    internal int fReturnUnknown;
    internal int fIssueInquiry;
    internal byte cTimeoutMultiplier;
}

internal unsafe struct BLUETOOTH_DEVICE_INFO {
    internal uint dwSize;
    internal ulong Address;
    internal uint ulClassofDevice;
    internal fixed char szName[248];
}

internal class BluetoothDevice {
    internal string Name;
    internal uint ClassOfDevice;
    internal ulong Address;
}

internal partial class Module1 {
    internal static List<BluetoothDevice> DevicesInRange = new List<BluetoothDevice>();
    private static Dictionary<nint, int> deviceSearches = new Dictionary<nint, int>();
    private static nint lastSearch;

    /// <summary>
    /// Starts a search and fills pbtdi with the first device in range. Returns the search handle,
    /// or null when no device is in range.
    /// </summary>
    internal static unsafe void* BluetoothFindFirstDevice(BLUETOOTH_DEVICE_SEARCH_PARAMS* pbtsp, BLUETOOTH_DEVICE_INFO* pbtdi) {
        if (DevicesInRange.Count == 0) {
            return null;
        }

        lastSearch++;
        deviceSearches[lastSearch] = 0;
        FillDeviceInfo(DevicesInRange[0], pbtdi);
        return (void*)lastSearch;
    }

    /// <summary>
    /// Fills pbtdi with the next device of the search; 0 when none is left.
    /// </summary>
    internal static unsafe int BluetoothFindNextDevice(void* hFind, BLUETOOTH_DEVICE_INFO* pbtdi) {
        if (!deviceSearches.TryGetValue((nint)hFind, out int index) || index + 1 >= DevicesInRange.Count) {
            return 0;
        }

        deviceSearches[(nint)hFind] = index + 1;
        FillDeviceInfo(DevicesInRange[index + 1], pbtdi);
        return 1;
    }

    internal static unsafe int BluetoothFindDeviceClose(void* hFind) {
        return deviceSearches.Remove((nint)hFind) ? 1 : 0;
    }

    private static unsafe void FillDeviceInfo(BluetoothDevice device, BLUETOOTH_DEVICE_INFO* pbtdi) {
        pbtdi->Address = device.Address;
        pbtdi->ulClassofDevice = device.ClassOfDevice;
        int length = System.Math.Min(device.Name.Length, 247);
        for (int i = 0; i < length; i++) {
            pbtdi->szName[i] = device.Name[i];
        }

        pbtdi->szName[length] = (char)0;
    }
}
