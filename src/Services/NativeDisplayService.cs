/*
 * Reads and rewrites the Windows monitor arrangement through user32 P/Invoke. GetDisplays lists
 * every desktop-attached adapter with a readable current mode, taking position and size from that
 * mode. It names each monitor from its device string, from the EDID stored in the registry, or
 * from the adapter. It also tags each entry with a display number taken from the order of active
 * paths in QueryDisplayConfig. Apply moves the layout so the primary sits at the origin, checks
 * every position through Validate, stages each change in the registry without resetting, and then
 * commits them all with one final call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using DisplayAlign.Models;
using Microsoft.Win32;

namespace DisplayAlign.Services;

public sealed class NativeDisplayService
{
    /// <summary>
    /// EnumCurrentSettings (-1) asks EnumDisplaySettingsEx for the mode now in use rather than an
    /// indexed mode. DispChangeSuccessful (0) is also used as the success value for the
    /// display-config calls, which return 0 on success.
    /// </summary>
    private const int EnumCurrentSettings = -1;
    private const int DispChangeSuccessful = 0;
    private const uint DisplayDeviceAttachedToDesktop = 0x00000001;
    private const uint DisplayDevicePrimaryDevice = 0x00000004;
    private const uint DmPosition = 0x00000020;
    private const uint CdsUpdateRegistry = 0x00000001;
    private const uint CdsTest = 0x00000002;
    private const uint CdsSetPrimary = 0x00000010;
    private const uint CdsNoReset = 0x10000000;
    private const uint QdcOnlyActivePaths = 0x00000002;
    private const uint DisplayConfigGetSourceName = 0x00000001;
    private const int ErrorInsufficientBuffer = 122;

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool EnumDisplayDevices(
        string? device,
        uint deviceNumber,
        ref DISPLAY_DEVICE displayDevice,
        uint flags);

    [DllImport("user32.dll")]
    private static extern int GetDisplayConfigBufferSizes(
        uint flags,
        out uint pathCount,
        out uint modeCount);

    [DllImport("user32.dll")]
    private static extern int QueryDisplayConfig(
        uint flags,
        ref uint pathCount,
        nint paths,
        ref uint modeCount,
        nint modes,
        nint topologyId);

    [DllImport("user32.dll")]
    private static extern int DisplayConfigGetDeviceInfo(
        ref DISPLAYCONFIG_SOURCE_DEVICE_NAME deviceName);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool EnumDisplaySettingsEx(
        string? deviceName,
        int modeNumber,
        ref DEVMODE devMode,
        uint flags);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int ChangeDisplaySettingsEx(
        string? deviceName,
        ref DEVMODE devMode,
        nint hwnd,
        uint flags,
        nint lParam);

    /// <summary>
    /// This overload takes a raw pointer so Apply can pass IntPtr.Zero as the mode; with a null
    /// device, that call commits every setting staged by earlier calls.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int ChangeDisplaySettingsEx(
        string? deviceName,
        nint devMode,
        nint hwnd,
        uint flags,
        nint lParam);

    /// <summary>
    /// Adapters are enumerated by index until EnumDisplayDevices reports none left. Adapters not
    /// attached to the desktop, or whose current mode can't be read, are skipped, so the list can
    /// be empty.
    /// </summary>
    public IReadOnlyList<DisplayInfo> GetDisplays()
    {
        var displays = new List<DisplayInfo>();
        // Display numbers are fetched once and looked up by GDI device name; an adapter missing
        // from the map gets a null WindowsNumber.
        var windowsNumbers = GetWindowsDisplayNumbers();
        uint adapterIndex = 0;
        while (true)
        {
            var adapter = DISPLAY_DEVICE.Create();
            if (!EnumDisplayDevices(null, adapterIndex, ref adapter, 0))
            {
                break;
            }

            if ((adapter.StateFlags & DisplayDeviceAttachedToDesktop) != 0)
            {
                var mode = DEVMODE.Create();
                if (EnumDisplaySettingsEx(adapter.DeviceName, EnumCurrentSettings, ref mode, 0))
                {
                    var monitorDetails = GetMonitorDetails(adapter);
                    // The checked casts throw OverflowException for a width or height above
                    // int.MaxValue instead of wrapping to a negative value.
                    displays.Add(new DisplayInfo
                    {
                        DeviceName = adapter.DeviceName,
                        MonitorId = monitorDetails.MonitorId,
                        FriendlyName = monitorDetails.FriendlyName,
                        WindowsNumber = windowsNumbers.TryGetValue(adapter.DeviceName, out var windowsNumber)
                            ? windowsNumber
                            : null,
                        X = mode.PositionX,
                        Y = mode.PositionY,
                        Width = checked((int)mode.PelsWidth),
                        Height = checked((int)mode.PelsHeight),
                        IsPrimary = (adapter.StateFlags & DisplayDevicePrimaryDevice) != 0
                    });
                }
            }

            adapterIndex++;
        }

        // The primary comes first, then the others by X and then Y. For example, a primary at
        // (1920,0) with others at (0,0) and (0,-1080) sorts as the primary, then (0,-1080), then
        // (0,0).
        return displays
            .OrderByDescending(display => display.IsPrimary)
            .ThenBy(display => display.X)
            .ThenBy(display => display.Y)
            .ToList();
    }

    /// <summary>
    /// Maps each GDI source name (case-insensitive) to the 1-based position of its path among the
    /// active paths. Any API failure returns the map as gathered so far, which is empty.
    /// </summary>
    private static Dictionary<string, int> GetWindowsDisplayNumbers()
    {
        var numbers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        // The path set can change between the size query and the query itself. An
        // ErrorInsufficientBuffer result retries with fresh sizes, and after three misses the
        // method returns an empty map.
        for (var attempt = 0; attempt < 3; attempt++)
        {
            int result = GetDisplayConfigBufferSizes(
                QdcOnlyActivePaths,
                out var pathCount,
                out var modeCount);
            if (result != DispChangeSuccessful)
            {
                return numbers;
            }

            var pathSize = Marshal.SizeOf<DISPLAYCONFIG_PATH_INFO>();
            var paths = Marshal.AllocHGlobal(checked((int)pathCount * pathSize));
            // The mode buffer must be supplied to QueryDisplayConfig, but nothing here reads it.
            var modes = Marshal.AllocHGlobal(checked((int)modeCount * 64));
            try
            {
                result = QueryDisplayConfig(
                    QdcOnlyActivePaths,
                    ref pathCount,
                    paths,
                    ref modeCount,
                    modes,
                    IntPtr.Zero);

                // Continuing exits the try block, so finally frees both buffers before the next
                // attempt allocates new ones.
                if (result == ErrorInsufficientBuffer)
                {
                    continue;
                }

                if (result != DispChangeSuccessful)
                {
                    return numbers;
                }

                // QueryDisplayConfig rewrites pathCount to the number of entries it filled, so
                // only those entries are read.
                for (var index = 0; index < pathCount; index++)
                {
                    var path = Marshal.PtrToStructure<DISPLAYCONFIG_PATH_INFO>(
                        IntPtr.Add(paths, checked(index * pathSize)));
                    // The header carries the request type, the size of the whole struct, and the
                    // path source's adapter and id; together these tell the call which source name
                    // to fill in.
                    var sourceName = new DISPLAYCONFIG_SOURCE_DEVICE_NAME
                    {
                        Header = new DISPLAYCONFIG_DEVICE_INFO_HEADER
                        {
                            Type = DisplayConfigGetSourceName,
                            Size = (uint)Marshal.SizeOf<DISPLAYCONFIG_SOURCE_DEVICE_NAME>(),
                            AdapterId = path.Source.AdapterId,
                            Id = path.Source.Id
                        }
                    };

                    // Failed lookups, blank names and names already numbered are skipped. With
                    // paths for DISPLAY2, DISPLAY1 and DISPLAY2 again, the result is DISPLAY2=1
                    // and DISPLAY1=2, and the third path is ignored.
                    if (DisplayConfigGetDeviceInfo(ref sourceName) != DispChangeSuccessful
                        || string.IsNullOrWhiteSpace(sourceName.ViewGdiDeviceName)
                        || numbers.ContainsKey(sourceName.ViewGdiDeviceName))
                    {
                        continue;
                    }

                    // The number is the path index plus one, so a skipped path leaves a gap
                    // instead of shifting later numbers.
                    numbers.Add(sourceName.ViewGdiDeviceName, index + 1);
                }

                return numbers;
            }
            finally
            {
                Marshal.FreeHGlobal(paths);
                Marshal.FreeHGlobal(modes);
            }
        }

        return numbers;
    }

    /// <summary>
    /// Enumerates the monitors under this adapter by passing the adapter name as the parent. For
    /// each monitor in turn it returns the first non-generic device string, or failing that an EDID
    /// name. MonitorId is always the first non-null DeviceID, even when the name comes from a later
    /// monitor.
    /// </summary>
    private static MonitorDetails GetMonitorDetails(DISPLAY_DEVICE adapter)
    {
        string? monitorName = null;
        string? monitorId = null;
        uint monitorIndex = 0;
        while (true)
        {
            var monitor = DISPLAY_DEVICE.Create();
            if (!EnumDisplayDevices(adapter.DeviceName, monitorIndex, ref monitor, 0))
            {
                break;
            }

            monitorId ??= monitor.DeviceID?.Trim();
            var name = monitor.DeviceString?.Trim();
            if (!string.IsNullOrWhiteSpace(name) && !IsGenericMonitorName(name!))
            {
                return new MonitorDetails(name!, monitorId ?? string.Empty);
            }

            monitorName ??= name;
            var edidName = TryReadEdidMonitorName(monitor.DeviceID);
            if (!string.IsNullOrWhiteSpace(edidName))
            {
                return new MonitorDetails(edidName!, monitorId ?? string.Empty);
            }

            monitorIndex++;
        }

        if (!string.IsNullOrWhiteSpace(monitorName) && !IsGenericMonitorName(monitorName!))
        {
            return new MonitorDetails(monitorName!, monitorId ?? string.Empty);
        }

        // The last fallback uses the adapter description, or else the device name without its
        // prefix ("\\.\DISPLAY1" becomes "DISPLAY1"). MonitorId stays empty when no monitor was
        // enumerated.
        return new MonitorDetails(
            string.IsNullOrWhiteSpace(adapter.DeviceString)
                ? adapter.DeviceName.Replace(@"\\.\", string.Empty)
                : adapter.DeviceString.Trim(),
            monitorId ?? string.Empty);
    }

    /// <summary>
    /// This is a case-insensitive substring match on English and Chinese marker phrases, so a name
    /// such as "Generic PnP Monitor" counts as generic and leads to the EDID lookup.
    /// </summary>
    private static bool IsGenericMonitorName(string name)
    {
        return name.IndexOf("Generic", StringComparison.OrdinalIgnoreCase) >= 0
            || name.IndexOf("PnP Monitor", StringComparison.OrdinalIgnoreCase) >= 0
            || name.IndexOf("通用监视器", StringComparison.OrdinalIgnoreCase) >= 0
            || name.IndexOf("通用即插即用", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Uses the second backslash-separated segment of the monitor DeviceID as the hardware id. For
    /// "MONITOR\ABC1234\{...}\0001", that gives "ABC1234", which is then opened under HKLM's
    /// DISPLAY enum key.
    /// </summary>
    private static string? TryReadEdidMonitorName(string? monitorDeviceId)
    {
        try
        {
            var deviceParts = monitorDeviceId?.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (deviceParts is null || deviceParts.Length < 2)
            {
                return null;
            }

            var hardwareId = deviceParts[1];
            using var displayKey = Registry.LocalMachine.OpenSubKey(
                @"SYSTEM\CurrentControlSet\Enum\DISPLAY\" + hardwareId);
            if (displayKey is null)
            {
                return null;
            }

            // Instance subkeys are tried in the order the registry returns them. Instances without
            // Device Parameters or a binary EDID value are skipped, and the first one that yields
            // a name wins.
            foreach (var instanceName in displayKey.GetSubKeyNames())
            {
                using var parametersKey = displayKey.OpenSubKey(instanceName + @"\Device Parameters");
                if (parametersKey?.GetValue("EDID") is not byte[] edid)
                {
                    continue;
                }

                var monitorName = ParseEdidMonitorName(edid);
                if (!string.IsNullOrWhiteSpace(monitorName))
                {
                    return AddManufacturerName(hardwareId, monitorName!);
                }
            }
        }
        catch (Exception exception) when (
            exception is UnauthorizedAccessException
            or System.IO.IOException
            or SecurityException)
        {
        }

        // Reached when the id has fewer than two segments, the key is missing, no instance yields
        // a name, or the registry throws one of the caught access, IO or security exceptions. Any
        // other exception propagates.
        return null;
    }

    /// <summary>
    /// Looks up the uppercased first three characters of the hardware id. For example, "DEL4123"
    /// with model "U2720Q" becomes "Dell U2720Q", while an unknown code or an id shorter than three
    /// characters leaves the model unchanged.
    /// </summary>
    private static string AddManufacturerName(string hardwareId, string modelName)
    {
        var manufacturerCode = hardwareId.Length >= 3
            ? hardwareId.Substring(0, 3).ToUpperInvariant()
            : string.Empty;
        var manufacturerName = manufacturerCode switch
        {
            "PHL" => "Philips",
            "VSC" => "ViewSonic",
            "DEL" => "Dell",
            "ACI" => "ASUS",
            "ACR" => "Acer",
            "SAM" => "Samsung",
            "GSM" => "LG",
            "LGD" => "LG Display",
            "BNQ" => "BenQ",
            "LEN" => "Lenovo",
            "HWP" => "HP",
            "APP" => "Apple",
            "AOC" => "AOC",
            "MSI" => "MSI",
            _ => string.Empty
        };

        // The prefix is skipped when the model already starts with the manufacturer name, so "Dell
        // U2720Q" isn't doubled.
        return !string.IsNullOrWhiteSpace(manufacturerName)
            && !modelName.StartsWith(manufacturerName, StringComparison.OrdinalIgnoreCase)
            ? manufacturerName + " " + modelName
            : modelName;
    }

    /// <summary>
    /// Scans the four 18-byte descriptor blocks of the EDID base block, which start at bytes 54,
    /// 72, 90 and 108, for the monitor-name descriptor.
    /// </summary>
    private static string? ParseEdidMonitorName(byte[] edid)
    {
        for (var index = 0; index < 4; index++)
        {
            var offset = 54 + (index * 18);
            // A block that would run past the end of a short EDID array is skipped rather than
            // read out of bounds.
            if (offset + 18 > edid.Length)
            {
                continue;
            }

            // A name descriptor starts with three zero bytes and has the tag byte 0xFC.
            var isMonitorNameDescriptor = edid[offset] == 0
                && edid[offset + 1] == 0
                && edid[offset + 2] == 0
                && edid[offset + 3] == 0xfc;

            if (!isMonitorNameDescriptor)
            {
                continue;
            }

            // The name is the 13 bytes after the 5-byte header, trimmed of padding. The first name
            // descriptor ends the search even if its text trims to empty, and callers treat blank
            // text as no name.
            var text = Encoding.ASCII.GetString(edid, offset + 5, 13)
                .Trim('\0', '\r', '\n', ' ');
            return text;
        }

        return null;
    }

    /// <summary>
    /// Runs DisplayLayoutRules.Validate first, then asks Windows, with CdsTest, whether each
    /// position would be accepted without changing anything. The first refusal throws, naming the
    /// monitor. Positions are checked one display at a time, not as a combined layout.
    /// </summary>
    public void Validate(IReadOnlyCollection<DisplayInfo> displays)
    {
        DisplayLayoutRules.Validate(displays);

        foreach (var display in displays)
        {
            var mode = GetCurrentMode(display.DeviceName);
            mode.PositionX = display.X;
            mode.PositionY = display.Y;
            // With only DmPosition set, only the position members count; the resolution and other
            // fields read from the current mode are passed back unchanged.
            mode.Fields = DmPosition;

            int result = ChangeDisplaySettingsEx(
                display.DeviceName,
                ref mode,
                IntPtr.Zero,
                CdsTest,
                IntPtr.Zero);

            if (result != DispChangeSuccessful)
            {
                throw new InvalidOperationException(
                    $"Windows 拒绝显示器 {display.FriendlyName} 的位置：{DescribeDisplayChangeError(result)}（错误代码 {result}）。");
            }
        }
    }

    /// <summary>
    /// Apply depends on the order of its steps: it normalizes, validates, stages each display, then
    /// commits all of them with a single final call.
    /// </summary>
    public void Apply(IReadOnlyCollection<DisplayInfo> displays)
    {
        // Shifts every display by the primary's offset. For example, a primary at (1920,0) and
        // another display at (0,0) become (0,0) and (-1920,0).
        var normalized = NormalizeToPrimary(displays);
        Validate(normalized);

        // The primary is staged first and is the only one to carry CdsSetPrimary.
        foreach (var display in normalized.OrderByDescending(display => display.IsPrimary))
        {
            var mode = GetCurrentMode(display.DeviceName);
            mode.PositionX = display.X;
            mode.PositionY = display.Y;
            mode.Fields = DmPosition;

            // CdsUpdateRegistry with CdsNoReset writes the position to the registry but defers it,
            // so nothing visible changes until the commit call below.
            uint flags = CdsUpdateRegistry | CdsNoReset;
            if (display.IsPrimary)
            {
                flags |= CdsSetPrimary;
            }

            int result = ChangeDisplaySettingsEx(
                display.DeviceName,
                ref mode,
                IntPtr.Zero,
                flags,
                IntPtr.Zero);

            if (result != DispChangeSuccessful)
            {
                throw new InvalidOperationException(
                    $"无法暂存显示器 {display.FriendlyName} 的位置：{DescribeDisplayChangeError(result)}（错误代码 {result}）。");
            }
        }

        // A null device with a null mode commits every staged change at once; a failure here
        // throws Win32Exception with a message describing the result code.
        int applyResult = ChangeDisplaySettingsEx(null, IntPtr.Zero, IntPtr.Zero, 0, IntPtr.Zero);
        if (applyResult != DispChangeSuccessful)
        {
            throw new Win32Exception(
                $"应用显示器布局失败：{DescribeDisplayChangeError(applyResult)}（错误代码 {applyResult}）。");
        }
    }

    /// <summary>
    /// Works on cloned items and requires exactly one primary; zero primaries or several throw
    /// InvalidOperationException before any coordinate changes.
    /// </summary>
    private static List<DisplayInfo> NormalizeToPrimary(
        IReadOnlyCollection<DisplayInfo> displays)
    {
        var normalized = displays
            .Select(display => display.Clone())
            .ToList();
        var primaryList = normalized.Where(display => display.IsPrimary).ToList();
        if (primaryList.Count != 1)
        {
            throw new InvalidOperationException("显示器布局必须且只能包含一个主显示器。");
        }

        var primary = primaryList[0];
        var deltaX = primary.X;
        var deltaY = primary.Y;

        foreach (var display in normalized)
        {
            display.X -= deltaX;
            display.Y -= deltaY;
        }

        return normalized;
    }

    /// <summary>
    /// Starting from the full current mode preserves the resolution and other settings when only
    /// the position is changed. A read failure throws Win32Exception carrying the last Win32 error.
    /// </summary>
    private static DEVMODE GetCurrentMode(string deviceName)
    {
        var mode = DEVMODE.Create();
        if (!EnumDisplaySettingsEx(deviceName, EnumCurrentSettings, ref mode, 0))
        {
            throw new Win32Exception(
                Marshal.GetLastWin32Error(),
                $"无法读取 {deviceName} 的当前显示模式。");
        }

        return mode;
    }

    /// <summary>
    /// Maps ChangeDisplaySettingsEx result codes to Chinese descriptions: the negative values are
    /// failures and 1 means a restart is required. Any other code gets a generic message.
    /// </summary>
    private static string DescribeDisplayChangeError(int result)
    {
        return result switch
        {
            -1 => "显示驱动程序未能应用设置",
            -2 => "当前显卡或显示器不支持该设置",
            -3 => "无法将设置写入系统配置",
            -4 => "调用标志组合无效",
            -5 => "显示参数无效",
            -6 => "当前双屏模式不支持该设置",
            1 => "需要重新启动系统后才能生效",
            _ => "Windows 返回了未知错误"
        };
    }

    /// <summary>
    /// Holds the name and id that GetMonitorDetails resolves for GetDisplays.
    /// </summary>
    private sealed class MonitorDetails
    {
        public MonitorDetails(string friendlyName, string monitorId)
        {
            FriendlyName = friendlyName;
            MonitorId = monitorId;
        }

        public string FriendlyName { get; }
        public string MonitorId { get; }
    }

    /// <summary>
    /// Mirrors the native struct with fixed-length Unicode buffers. Create sets Size, which
    /// EnumDisplayDevices requires before it fills the struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DISPLAY_DEVICE
    {
        public int Size;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceString;

        public uint StateFlags;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceID;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceKey;

        public static DISPLAY_DEVICE Create()
        {
            return new DISPLAY_DEVICE
            {
                Size = Marshal.SizeOf<DISPLAY_DEVICE>(),
                DeviceName = string.Empty,
                DeviceString = string.Empty,
                DeviceID = string.Empty,
                DeviceKey = string.Empty
            };
        }
    }

    /// <summary>
    /// This is the display form of the native mode struct, with position, orientation and fixed
    /// output in the union slot. Create sets Size so the API knows which layout it was given.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DEVMODE
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;

        public ushort SpecVersion;
        public ushort DriverVersion;
        public ushort Size;
        public ushort DriverExtra;
        public uint Fields;
        public int PositionX;
        public int PositionY;
        public uint DisplayOrientation;
        public uint DisplayFixedOutput;
        public short Color;
        public short Duplex;
        public short YResolution;
        public short TTOption;
        public short Collate;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string FormName;

        public ushort LogPixels;
        public uint BitsPerPel;
        public uint PelsWidth;
        public uint PelsHeight;
        public uint DisplayFlags;
        public uint DisplayFrequency;
        public uint ICMMethod;
        public uint ICMIntent;
        public uint MediaType;
        public uint DitherType;
        public uint Reserved1;
        public uint Reserved2;
        public uint PanningWidth;
        public uint PanningHeight;

        public static DEVMODE Create()
        {
            return new DEVMODE
            {
                DeviceName = string.Empty,
                FormName = string.Empty,
                Size = (ushort)Marshal.SizeOf<DEVMODE>()
            };
        }
    }

    /// <summary>
    /// Pack=4 places the 64-bit adapter id on a 4-byte boundary, as the native two-part LUID is, so
    /// field offsets and the reported Size match what the API expects.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    private struct DISPLAYCONFIG_DEVICE_INFO_HEADER
    {
        public uint Type;
        public uint Size;
        public long AdapterId;
        public uint Id;
    }

    /// <summary>
    /// Entries are read from the unmanaged buffer at index times this struct's marshaled size; only
    /// Source is used.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    private struct DISPLAYCONFIG_PATH_INFO
    {
        public DISPLAYCONFIG_PATH_SOURCE_INFO Source;
        public DISPLAYCONFIG_PATH_TARGET_INFO Target;
        public uint Flags;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    private struct DISPLAYCONFIG_PATH_SOURCE_INFO
    {
        public long AdapterId;
        public uint Id;
        public uint ModeInfoIndex;
        public uint StatusFlags;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    private struct DISPLAYCONFIG_PATH_TARGET_INFO
    {
        public long AdapterId;
        public uint Id;
        public uint ModeInfoIndex;
        public uint OutputTechnology;
        public uint Rotation;
        public uint Scaling;
        public uint RefreshNumerator;
        public uint RefreshDenominator;
        public uint ScanLineOrdering;
        public int TargetAvailable;
        public uint StatusFlags;
    }

    /// <summary>
    /// Serves as both the request and the reply for DisplayConfigGetDeviceInfo. ViewGdiDeviceName
    /// receives the same GDI name that EnumDisplayDevices reports, which is what lets the two sets
    /// of results be matched.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    private struct DISPLAYCONFIG_SOURCE_DEVICE_NAME
    {
        public DISPLAYCONFIG_DEVICE_INFO_HEADER Header;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string ViewGdiDeviceName;
    }
}
