// Stand-in for the ZMotion ZMC controller's native ZAux library (a device; the vendor's library is
// not to be had). It holds exactly the ZAux_* calls the card makes. Behind them sit in-memory
// controllers (ZmcController) that answer at the addresses in ZMOTION_CONTROLLERS, move their axes
// in real time and answer every call from their own state.
using System.Text;

namespace Plugin.Motion.ZMotion.SDK;

/// <summary>
/// ZMotion 控制器函数库（ZAux）的替身：每个调用都由内存中的控制器执行。
/// </summary>
public static class ZAux
{
    // Error codes come from the card's own table in ZMotionErrorMapper.
    internal const int InvalidArgument = 3;
    internal const int ConnectionFailed = 4;
    internal const int AxisError = 6;
    internal const int NotInitialized = 12;

    // Calls come from several threads at once (RefreshAxes runs the axes in parallel).
    private static readonly object Gate = new();
    private static readonly Dictionary<string, ZmcController> Controllers = new();
    private static readonly Dictionary<IntPtr, ZmcController> Handles = new();
    private static int _lastHandle;

    public static int ZAux_SearchEthlist(StringBuilder buffer, int bufferLength, uint timeoutMs)
    {
        buffer.Append(Fit(string.Join(";", Addresses()), bufferLength));
        return 0;
    }

    /// <summary>
    /// No link is opened: only an address in the configured list succeeds, and it binds a new
    /// handle to that address's in-memory controller, whereas the real call connects to a
    /// controller over Ethernet.
    /// </summary>
    public static int ZAux_OpenEth(string ipAddress, out IntPtr handle) =>
        Open(Addresses().Contains(ipAddress) ? ipAddress : null, out handle);

    /// <summary>
    /// Any port number of 1 or more succeeds and opens an in-memory controller keyed by the port
    /// name; no serial port is touched, unlike the real call.
    /// </summary>
    public static int ZAux_OpenCom(uint comId, out IntPtr handle) => Open(comId >= 1 ? $"COM{comId}" : null, out handle);

    public static int ZAux_Close(IntPtr handle)
    {
        lock (Gate) return Handles.Remove(handle) ? 0 : NotInitialized;
    }

    public static int ZAux_DirectCommand(IntPtr handle, string command, StringBuilder response, int responseLength) =>
        Run(handle, c => c.Execute(command, response, responseLength));

    public static int ZAux_Execute(IntPtr handle, string command, StringBuilder response, int responseLength) =>
        Run(handle, c => c.Execute(command, response, responseLength));

    public static int ZAux_Direct_SetAtype(IntPtr handle, int axis, int value) => Write(handle, "ATYPE", axis, value);
    public static int ZAux_Direct_SetUnits(IntPtr handle, int axis, float value) => Write(handle, "UNITS", axis, value);
    public static int ZAux_Direct_SetAccel(IntPtr handle, int axis, float value) => Write(handle, "ACCEL", axis, value);
    public static int ZAux_Direct_SetDecel(IntPtr handle, int axis, float value) => Write(handle, "DECEL", axis, value);
    public static int ZAux_Direct_SetFastDec(IntPtr handle, int axis, float value) => Write(handle, "FASTDEC", axis, value);
    public static int ZAux_Direct_SetLspeed(IntPtr handle, int axis, float value) => Write(handle, "LSPEED", axis, value);
    public static int ZAux_Direct_SetSpeed(IntPtr handle, int axis, float value) => Write(handle, "SPEED", axis, value);
    public static int ZAux_Direct_SetCreep(IntPtr handle, int axis, float value) => Write(handle, "CREEP", axis, value);
    public static int ZAux_Direct_SetDatumIn(IntPtr handle, int axis, int value) => Write(handle, "DATUM_IN", axis, value);
    public static int ZAux_Direct_SetAlmIn(IntPtr handle, int axis, int value) => Write(handle, "ALM_IN", axis, value);
    public static int ZAux_Direct_SetFwdIn(IntPtr handle, int axis, int value) => Write(handle, "FWD_IN", axis, value);
    public static int ZAux_Direct_SetRevIn(IntPtr handle, int axis, int value) => Write(handle, "REV_IN", axis, value);
    public static int ZAux_Direct_SetFsLimit(IntPtr handle, int axis, float value) => Write(handle, "FS_LIMIT", axis, value);
    public static int ZAux_Direct_SetRsLimit(IntPtr handle, int axis, float value) => Write(handle, "RS_LIMIT", axis, value);
    public static int ZAux_Direct_SetDpos(IntPtr handle, int axis, float value) => Write(handle, "DPOS", axis, value);
    public static int ZAux_Direct_SetAxisEnable(IntPtr handle, int axis, int value) => Write(handle, "AXIS_ENABLE", axis, value);
    public static int ZAux_Direct_SetOp(IntPtr handle, int output, uint value) => Write(handle, "OP", output, value);
    public static int ZAux_Direct_SetDA(IntPtr handle, int channel, float value) => Write(handle, "AOUT", channel, value);

    public static int ZAux_Direct_GetDpos(IntPtr handle, int axis, ref float value) => Read(handle, "DPOS", axis, ref value);
    public static int ZAux_Direct_GetVpSpeed(IntPtr handle, int axis, ref float value) => Read(handle, "VP_SPEED", axis, ref value);
    public static int ZAux_Direct_GetAxisStatus(IntPtr handle, int axis, ref int value) => Read(handle, "AXISSTATUS", axis, ref value);
    public static int ZAux_Direct_GetAxisEnable(IntPtr handle, int axis, ref int value) => Read(handle, "AXIS_ENABLE", axis, ref value);
    /// <summary>
    /// Inputs here read back the output of the same number, where a real controller reads its
    /// physical inputs.
    /// </summary>
    public static int ZAux_Direct_GetIn(IntPtr handle, int input, ref uint value) => Read(handle, "IN", input, ref value);
    public static int ZAux_Direct_GetOp(IntPtr handle, int output, ref uint value) => Read(handle, "OP", output, ref value);
    /// <summary>
    /// AD channels here read back the DA value of the same channel, where a real controller samples
    /// its analog inputs.
    /// </summary>
    public static int ZAux_Direct_GetAD(IntPtr handle, int channel, ref float value) => Read(handle, "AIN", channel, ref value);
    public static int ZAux_Direct_GetDA(IntPtr handle, int channel, ref float value) => Read(handle, "AOUT", channel, ref value);

    public static int ZAux_Direct_Single_Move(IntPtr handle, int axis, float distance) =>
        Run(handle, c => c.Move(new[] { axis }, new double[] { distance }, relative: true));

    public static int ZAux_Direct_Single_MoveAbs(IntPtr handle, int axis, float position) =>
        Run(handle, c => c.Move(new[] { axis }, new double[] { position }, relative: false));

    public static int ZAux_Direct_Move(IntPtr handle, int count, int[] axes, float[] distances) =>
        Run(handle, c => c.Move(axes.Take(count).ToArray(), distances.Take(count).Select(d => (double)d).ToArray(), relative: true));

    public static int ZAux_Direct_MoveAbs(IntPtr handle, int count, int[] axes, float[] positions) =>
        Run(handle, c => c.Move(axes.Take(count).ToArray(), positions.Take(count).Select(p => (double)p).ToArray(), relative: false));

    public static int ZAux_Direct_Single_Vmove(IntPtr handle, int axis, int direction) => Run(handle, c => c.Vmove(axis, direction));
    public static int ZAux_Direct_Single_Datum(IntPtr handle, int axis, int mode) => Run(handle, c => c.Datum(axis, mode));
    public static int ZAux_Direct_Single_Cancel(IntPtr handle, int axis, int mode) => Run(handle, c => c.Cancel(axis, mode));
    public static int ZAux_Direct_Rapidstop(IntPtr handle, int mode) => Run(handle, c => c.Rapidstop(mode));

    /// <summary>
    /// 截断到调用方缓冲区能容纳的长度（保留结尾符的位置）。
    /// </summary>
    internal static string Fit(string text, int bufferLength) =>
        bufferLength > 0 && text.Length >= bufferLength ? text[..(bufferLength - 1)] : text;

    private static string[] Addresses() =>
        (Environment.GetEnvironmentVariable("ZMOTION_CONTROLLERS") is { Length: > 0 } list ? list : "127.0.0.1")
            .Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);

    private static int Open(string? address, out IntPtr handle)
    {
        handle = IntPtr.Zero;
        if (address is null) return ConnectionFailed;
        lock (Gate)
        {
            // A controller keeps its state for as long as the process runs, across handles.
            if (!Controllers.TryGetValue(address, out var controller)) Controllers[address] = controller = new ZmcController();
            handle = ++_lastHandle;
            Handles[handle] = controller;
            return 0;
        }
    }

    private static int Run(IntPtr handle, Func<ZmcController, int> action)
    {
        lock (Gate)
        {
            if (!Handles.TryGetValue(handle, out var controller)) return NotInitialized;
            controller.Advance();
            return action(controller);
        }
    }

    private static int Write(IntPtr handle, string name, int index, double value) => Run(handle, c => c.Write(name, index, value));

    private static int Read(IntPtr handle, string name, int index, out double value)
    {
        double read = 0;
        int result = Run(handle, c => c.Read(name, index, out read));
        value = read;
        return result;
    }

    private static int Read(IntPtr handle, string name, int index, ref float value)
    {
        int result = Read(handle, name, index, out double read);
        value = (float)read;
        return result;
    }

    private static int Read(IntPtr handle, string name, int index, ref int value)
    {
        int result = Read(handle, name, index, out double read);
        value = (int)read;
        return result;
    }

    private static int Read(IntPtr handle, string name, int index, ref uint value)
    {
        int result = Read(handle, name, index, out double read);
        value = (uint)read;
        return result;
    }
}
