// Stand-in for one ZMotion ZMC controller behind the ZAux stand-in: 4 axes, 16 inputs, 16 outputs,
// 4 AD and 4 DA channels. Outputs are wired back to the inputs of the same number and DA channel n
// to AD channel n. Axes move in real time at SPEED with no ramps; positions, speeds and limits are
// the raw numbers the card sends. Written from how the card uses the controller.
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using static Plugin.Motion.ZMotion.SDK.ZAux;

namespace Plugin.Motion.ZMotion.SDK;

/// <summary>
/// 内存中的 ZMC 控制器：保存轴参数与 I/O，并按时间推进各轴运动。
/// </summary>
internal sealed class ZmcController
{
    // The final approach of a DATUM run at CREEP lasts this long, so homing takes a visible time
    // even when the axis already stands at 0.
    private const double ApproachSeconds = 0.1;
    private static readonly Stopwatch Clock = Stopwatch.StartNew();
    private static readonly Regex StatementPattern = new(@"^(\?)?\s*([A-Z_]+)\s*(?:\(([^)]*)\))?\s*(?:=\s*(\S+))?$");

    private readonly Axis[] _axes = { new(), new(), new(), new() };
    private readonly double[] _outputs = new double[16];
    private readonly double[] _analog = new double[4];
    private int _baseX;
    private int _baseY = 1;
    private double _now;

    /// <summary>
    /// 把各轴推进到当前时刻。
    /// </summary>
    public void Advance()
    {
        _now = Clock.Elapsed.TotalSeconds;
        foreach (var axis in _axes) axis.Advance(_now);
    }

    public int Read(string name, int index, out double value)
    {
        if (index < 0)
        {
            // Values without an index are the controller's counts; inputs match outputs one to one.
            value = name switch { "MAX_AXIS" => _axes.Length, "IN_PORT_COUNT" or "OUT_PORT_COUNT" => _outputs.Length, _ => -1 };
            return value < 0 ? InvalidArgument : 0;
        }

        value = 0;
        if (Port(name) is { } port)
        {
            if (index >= port.Length) return InvalidArgument;
            value = port[index];
            return 0;
        }

        if (name is not ("AXISSTATUS" or "VP_SPEED") && !_axes[0].Values.ContainsKey(name)) return InvalidArgument;
        if (!IsAxis(index)) return AxisError;
        var axis = _axes[index];
        value = name switch { "AXISSTATUS" => Status(axis), "VP_SPEED" => axis.Speed(_now), _ => axis.Values[name] };
        return 0;
    }

    public int Write(string name, int index, double value)
    {
        // Inputs and AD channels only read back what the outputs and DA channels hold.
        if (index < 0 || name is "IN" or "AIN") return InvalidArgument;
        if (Port(name) is { } port)
        {
            if (index >= port.Length) return InvalidArgument;
            port[index] = value;
            return 0;
        }

        if (!_axes[0].Values.ContainsKey(name)) return InvalidArgument;
        if (!IsAxis(index)) return AxisError;
        // An input number names one of the controller's inputs; a negative one means none.
        if (name.EndsWith("_IN") && value >= _outputs.Length) return InvalidArgument;
        // A new DPOS redefines where the axis stands, so a move in progress ends there.
        if (name == "DPOS") _axes[index].Path = null;
        _axes[index].Values[name] = value;
        return 0;
    }

    /// <summary>
    /// 各轴同时起步、同时到达，合成速度取第一个轴的 SPEED。
    /// </summary>
    public int Move(int[] axes, double[] values, bool relative)
    {
        if (axes.Length == 0 || axes.Length != values.Length || axes.Distinct().Count() != axes.Length) return InvalidArgument;
        if (!axes.All(IsAxis)) return AxisError;
        double speed = _axes[axes[0]].Values["SPEED"];
        if (speed <= 0) return InvalidArgument;

        double[] from = axes.Select(a => _axes[a].Position).ToArray();
        double[] to = values.Select((v, i) => relative ? from[i] + v : v).ToArray();
        double duration = Math.Sqrt(from.Select((f, i) => (to[i] - f) * (to[i] - f)).Sum()) / speed;
        return Start(axes, duration, from.Select((f, i) => (Func<double, double>)(e => duration > 0 ? f + (to[i] - f) * e / duration : to[i])).ToArray());
    }

    public int Vmove(int axis, int direction)
    {
        if (!IsAxis(axis)) return AxisError;
        double velocity = Math.Sign(direction) * _axes[axis].Values["SPEED"];
        if (velocity == 0) return InvalidArgument;
        double from = _axes[axis].Position;
        return Start(new[] { axis }, double.PositiveInfinity, new Func<double, double>[] { e => from + velocity * e });
    }

    /// <summary>
    /// 回零：以 SPEED 快速移到原点开关处，再以 CREEP 爬行到 0 并停在 0。
    /// </summary>
    public int Datum(int axis, int mode)
    {
        if (!IsAxis(axis)) return AxisError;
        var values = _axes[axis].Values;
        if (mode is < 0 or > 6 || values["SPEED"] <= 0 || values["CREEP"] <= 0) return InvalidArgument;

        double from = _axes[axis].Position;
        // The home switch lies one approach away from 0, on the side where the axis stands.
        double homeSwitch = (from < 0 ? -1 : 1) * values["CREEP"] * ApproachSeconds;
        double fast = Math.Abs(homeSwitch - from) / values["SPEED"];
        double duration = fast + ApproachSeconds;
        return Start(new[] { axis }, duration, new Func<double, double>[]
        {
            e => e < fast ? from + (homeSwitch - from) * e / fast : homeSwitch * (duration - e) / ApproachSeconds,
        });
    }

    public int Cancel(int axis, int mode)
    {
        if (!IsAxis(axis)) return AxisError;
        if (mode is < 0 or > 3) return InvalidArgument;
        _axes[axis].Path = null;
        return 0;
    }

    public int Rapidstop(int mode)
    {
        if (mode is < 0 or > 3) return InvalidArgument;
        foreach (var axis in _axes) axis.Path = null;
        return 0;
    }

    /// <summary>
    /// 执行命令行：<c>?NAME</c>、<c>?NAME(n)</c>、<c>NAME(n)=value</c>、<c>BASE(a,b)</c> 与 <c>MOVECIRC(...)</c>，按换行分隔。
    /// </summary>
    public int Execute(string command, StringBuilder response, int responseLength)
    {
        var replies = new List<string>();
        foreach (string line in command.Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
        {
            int result = Statement(line.ToUpperInvariant(), replies);
            if (result != 0) return result;
        }

        response.Append(Fit(string.Join("\n", replies), responseLength));
        return 0;
    }

    private int Statement(string line, List<string> replies)
    {
        var match = StatementPattern.Match(line);
        if (!match.Success || !TryNumbers(match.Groups[3], out double[] args)) return InvalidArgument;
        string name = match.Groups[2].Value;
        bool query = match.Groups[1].Success;

        if (match.Groups[4].Success)
        {
            if (query || args.Length != 1 || !double.TryParse(match.Groups[4].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                return InvalidArgument;
            return Write(name, (int)args[0], value);
        }

        if (query && args.Length <= 1)
        {
            int result = Read(name, args.Length == 1 ? (int)args[0] : -1, out double value);
            if (result == 0) replies.Add(value.ToString(CultureInfo.InvariantCulture));
            return result;
        }

        if (!query && name == "BASE" && args.Length == 2)
        {
            if (args.Any(a => a < 0 || a >= _axes.Length)) return AxisError;
            if ((int)args[0] == (int)args[1]) return InvalidArgument;
            (_baseX, _baseY) = ((int)args[0], (int)args[1]);
            return 0;
        }

        if (!query && name == "MOVECIRC" && args.Length == 5) return Arc(args[0], args[1], args[2], args[3], (int)args[4]);
        return InvalidArgument;
    }

    /// <summary>
    /// 在 BASE 两轴上走圆弧：终点与圆心相对当前位置，1 为顺时针，0 为逆时针；终点与起点重合时走整圆。
    /// </summary>
    private int Arc(double endX, double endY, double centreX, double centreY, int direction)
    {
        var x = _axes[_baseX];
        var y = _axes[_baseY];
        double startRadius = Math.Sqrt(centreX * centreX + centreY * centreY);
        double endRadius = Math.Sqrt((endX - centreX) * (endX - centreX) + (endY - centreY) * (endY - centreY));
        double speed = x.Values["SPEED"];
        if (direction is not (1 or 0) || startRadius == 0 || endRadius == 0 || speed <= 0) return InvalidArgument;

        // Counter-clockwise turns the angle up, clockwise down.
        int sense = direction == 1 ? -1 : 1;
        double startAngle = Math.Atan2(-centreY, -centreX);
        double turn = ((sense * (Math.Atan2(endY - centreY, endX - centreX) - startAngle)) % Math.Tau + Math.Tau) % Math.Tau;
        if (turn < 1e-9) turn = Math.Tau;
        double sweep = sense * turn;
        double duration = (startRadius + endRadius) / 2 * turn / speed;
        double originX = x.Position + centreX;
        double originY = y.Position + centreY;

        double Radius(double e) => startRadius + (endRadius - startRadius) * e / duration;
        double Angle(double e) => startAngle + sweep * e / duration;
        return Start(new[] { _baseX, _baseY }, duration, new Func<double, double>[]
        {
            e => originX + Radius(e) * Math.Cos(Angle(e)),
            e => originY + Radius(e) * Math.Sin(Angle(e)),
        });
    }

    private int Start(int[] axes, double duration, Func<double, double>[] paths)
    {
        for (int i = 0; i < axes.Length; i++)
        {
            var axis = _axes[axes[i]];
            (axis.Path, axis.Started, axis.Duration) = (paths[i], _now, duration);
        }

        return 0;
    }

    /// <summary>
    /// 轴状态位：bit0 运动中，bit1 轴使能，bit5 正向软限位，bit6 负向软限位，bit7 ALM_IN 输入为 ON。
    /// </summary>
    private int Status(Axis axis)
    {
        int alarmInput = (int)axis.Values["ALM_IN"];
        int status = 0;
        if (axis.Path != null) status |= 1 << 0;
        if (axis.Values["AXIS_ENABLE"] != 0) status |= 1 << 1;
        if (axis.Position >= axis.Values["FS_LIMIT"]) status |= 1 << 5;
        if (axis.Position <= axis.Values["RS_LIMIT"]) status |= 1 << 6;
        if (alarmInput >= 0 && alarmInput < _outputs.Length && _outputs[alarmInput] != 0) status |= 1 << 7;
        return status;
    }

    private bool IsAxis(int axis) => axis >= 0 && axis < _axes.Length;

    private double[]? Port(string name) => name switch
    {
        "IN" or "OP" => _outputs,
        "AIN" or "AOUT" => _analog,
        _ => null,
    };

    private static bool TryNumbers(Group group, out double[] numbers)
    {
        string[] parts = group.Success ? group.Value.Split(',') : Array.Empty<string>();
        numbers = new double[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i])) return false;
        }

        return true;
    }

    private sealed class Axis
    {
        public readonly Dictionary<string, double> Values = new()
        {
            ["ATYPE"] = 0, ["UNITS"] = 1, ["LSPEED"] = 0, ["SPEED"] = 100, ["CREEP"] = 10,
            ["ACCEL"] = 1000, ["DECEL"] = 1000, ["FASTDEC"] = 0,
            ["DATUM_IN"] = -1, ["ALM_IN"] = -1, ["FWD_IN"] = -1, ["REV_IN"] = -1,
            ["FS_LIMIT"] = 2e8, ["RS_LIMIT"] = -2e8, ["AXIS_ENABLE"] = 0, ["DPOS"] = 0,
        };

        /// <summary>运动中的位置随起步后时间（秒）的变化；为空时轴静止。</summary>
        public Func<double, double>? Path;
        public double Started;
        public double Duration;

        public double Position => Values["DPOS"];

        public void Advance(double now)
        {
            if (Path is null) return;
            double elapsed = Math.Min(now - Started, Duration);
            double position = Path(elapsed);
            // A move never passes the soft limits: it stops where it reaches one.
            double limited = Math.Max(Math.Min(position, Values["FS_LIMIT"]), Values["RS_LIMIT"]);
            Values["DPOS"] = limited;
            if (elapsed >= Duration || limited != position) Path = null;
        }

        public double Speed(double now)
        {
            if (Path is null) return 0;
            const double step = 1e-3;
            double elapsed = Math.Min(now - Started, Duration);
            return (Path(Math.Min(elapsed + step, Duration)) - Path(elapsed)) / step;
        }
    }
}
