/*
 * Drives a ZMotion controller over Ethernet or a serial port through the ZAux SDK. Positions,
 * speeds and accelerations are converted between the host's millimetre units and card pulses using
 * a per-axis pulses-per-mm factor. Initialize or InitializeCom opens the handle, queries the
 * controller's axis and I/O counts, rebuilds the per-axis state arrays and then writes each
 * AxisParam to the card; until that succeeds most card calls return -1. Single-axis motion calls
 * write a speed and acceleration profile to one axis and then issue the move, and interpolated
 * moves take that profile from the first listed axis (or AxisX for arcs). Homing completion is
 * tracked in software: HomeMove arms a per-axis flag, RefreshHomeState watches the raw status, and
 * stops, servo-off or lost servo-ready clear that state.
 */
using System.Runtime.InteropServices;
using System.Text;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.AdapterSupport;
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;
using BRAVANIA.Motion.Requests;
using BRAVANIA.Plugin.SDK.Registration;
using Plugin.Motion.ZMotion.SDK;

namespace Plugin.Motion.ZMotion.Drivers;

/// <summary>
/// 正运动（ZMotion）板卡实现 - 完整功能
/// </summary>
[Singleton<IMotionCard>][Named<IMotionCard>("ZMotion")]
public class ZMotionZmcCard : IMotionCard, IInterpolationMotionCard, IMultiAxisPointMotionCard, INamedChannelMotionCard, IAnalogConfigurableCard, IAxisStatusNormalizer, IHomeStatusMotionCard
{
    /// <summary>
    /// Optional logger; every log call uses ?. so a null logger only silences logging and changes
    /// no behaviour.
    /// </summary>
    private readonly ILogService? _logger;
    /// <summary>
    /// Last list given to ApplyAxisParams, indexed by axis number; read by AxisPulseEquiv and
    /// ApplyAxisParamsToCard, and axes beyond its length fall back to PulseEquiv and default
    /// parameters.
    /// </summary>
    private IReadOnlyList<AxisParam> _axisParams = Array.Empty<AxisParam>();
    /// <summary>
    /// Rebuilt with AxisCount entries by BuildAxisCollection; empty until a connection succeeds, so
    /// ApplyAxisParams before that only stores the list.
    /// </summary>
    private AxisState[] _axes = Array.Empty<AxisState>();
    /// <summary>
    /// True once a tracked home has finished for that axis; it is the only source of the Origin
    /// flag reported by NormalizeAxisStatus.
    /// </summary>
    private bool[] _homed = Array.Empty<bool>();
    /// <summary>
    /// Armed by StartHomeTracking after a successful datum command and cleared on completion, stop,
    /// e-stop or servo loss.
    /// </summary>
    private bool[] _homing = Array.Empty<bool>();
    /// <summary>
    /// Set when status bit 0 is seen while homing; completion requires this flag, so a home is not
    /// finished until the bit has been seen set and then clear.
    /// </summary>
    private bool[] _homeStartObserved = Array.Empty<bool>();
    /// <summary>
    /// Set only after the handle is open, counts are queried and axes rebuilt; most public calls
    /// return -1 while it is false, and Close clears it.
    /// </summary>
    private bool _initialized = false;
    /// <summary>
    /// Fixed at construction; the one- and two-argument constructors pass 0.
    /// </summary>
    private readonly int _cardId;
    /// <summary>
    /// Filled by the out parameter of ZAux_OpenEth or ZAux_OpenCom and reset to IntPtr.Zero by
    /// Close; every SDK call passes it.
    /// </summary>
    private IntPtr _handle = IntPtr.Zero;
    /// <summary>
    /// Channel-indexed analog configs copied in by ApplyAnalogCfg; a channel at or past the array's
    /// end is scaled with a null config.
    /// </summary>
    private AnalogChannelCfg[] _adConfigs = Array.Empty<AnalogChannelCfg>();
    private AnalogChannelCfg[] _daConfigs = Array.Empty<AnalogChannelCfg>();

    public int CardId => _cardId;
    public bool IsInitialized => _initialized;

    public void RefreshAxes() => MotionCardStateRefresher.RefreshAll(this);

    public void RefreshAxis(int axisNo) => MotionCardStateRefresher.RefreshOne(this, axisNo);

    /// <summary>
    /// Exposes the _axes array itself; each successful connection replaces it with a new array, so
    /// a reference taken earlier keeps pointing at the old axis objects.
    /// </summary>
    public IReadOnlyList<IAxis> Axes => _axes;

    public IReadOnlyList<IDiPort> DiPorts => Array.Empty<IDiPort>();

    public IReadOnlyList<IDoPort> DoPorts => Array.Empty<IDoPort>();

    public IReadOnlyList<IAdPort> AdPorts => Array.Empty<IAdPort>();

    public IReadOnlyList<IDaPort> DaPorts => Array.Empty<IDaPort>();

    public string Key { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Default of 8 is replaced when the controller reports a positive axis count; DI and DO accept
    /// a reported 0, and no code in this class changes AdCount or DaCount.
    /// </summary>
    public int AxisCount { get; private set; } = 8;
    public int DiCount { get; private set; } = 32;
    public int DoCount { get; private set; } = 32;
    public int AdCount { get; private set; } = 4;
    public int DaCount { get; private set; } = 4;
    public IMotionErrorMapper ErrorMapper { get; } = new ZMotionErrorMapper();

    public string IpAddress { get; set; } = "192.168.0.11";
    /// <summary>
    /// Fallback pulses per mm for any axis that has no AxisParam or whose PulsePerMm is zero or
    /// negative.
    /// </summary>
    public double PulseEquiv { get; set; } = 1000.0;
    /// <summary>
    /// Used as-is, without pulse scaling, whenever a move or configuration supplies an acceleration
    /// of zero or less.
    /// </summary>
    public float DefaultAccel { get; set; } = 1000.0f;
    public float DefaultDecel { get; set; } = 1000.0f;

    /// <summary>
    /// Both short constructors chain to the full one with card id 0.
    /// </summary>
    public ZMotionZmcCard(ILogService? logger = null) : this(0, "192.168.0.11", logger)
    {
    }

    public ZMotionZmcCard(string ipAddress, ILogService? logger = null) : this(0, ipAddress, logger)
    {
    }

    public ZMotionZmcCard(int cardId, string ipAddress, ILogService? logger = null)
    {
        _cardId = cardId;
        IpAddress = ipAddress;
        _logger = logger;
    }

    /// <summary>
    /// Replaces only the Param of axis objects that already exist, up to the shorter of the two
    /// lengths; names stay as built. When the card is connected the parameters are also written to
    /// the card at once, otherwise they are applied during the next Initialize.
    /// </summary>
    public void ApplyAxisParams(IReadOnlyList<AxisParam> axisParams)
    {
        _axisParams = axisParams;
        int count = Math.Min(_axes.Length, axisParams.Count);
        for (int i = 0; i < count; i++) _axes[i].Param = axisParams[i];
        if (_initialized) ApplyAxisParamsToCard();
    }

    /// <summary>
    /// Replaces all four per-axis arrays, so any homing state is lost on reconnect. Axes without a
    /// parameter get a default one; for example, two AxisParams and AxisCount 4 give axes 2 and 3
    /// the names "Axis2" and "Axis3".
    /// </summary>
    private void BuildAxisCollection()
    {
        _axes = new AxisState[AxisCount];
        _homed = new bool[AxisCount];
        _homing = new bool[AxisCount];
        _homeStartObserved = new bool[AxisCount];

        for (int i = 0; i < AxisCount; i++)
        {
            _axes[i] = new AxisState
            {
                Index = i,
                Name = i < _axisParams.Count ? _axisParams[i].Name : $"Axis{i}",
                Param = i < _axisParams.Count ? _axisParams[i] : new AxisParam { Index = i, Name = $"Axis{i}" }
            };
        }
    }

    /// <summary>
    /// Returns the SDK error code if the connection fails, 0 on success and -1 on an exception. The
    /// hardware query must come before BuildAxisCollection so the arrays match the controller's
    /// axis count. _initialized must be true before ApplyAxisParamsToCard, because ConfigureAxis
    /// returns -1 while it is false.
    /// </summary>
    public int Initialize()
    {
        try
        {
            _logger?.Info($"初始化正运动板卡 {Name}, IP={IpAddress}");

            // The out parameter overwrites any handle held from an earlier connection.
            int result = ZAux.ZAux_OpenEth(IpAddress, out _handle);
            if (result != 0)
            {
                _logger?.Error($"正运动板卡连接失败: 错误码={result}");
                return result;
            }

            _logger?.Info($"正运动板卡连接成功: {IpAddress}");

            // 查询控制器硬件资源
            QueryHardwareCounts();

            // 根据查询结果重建轴集合
            BuildAxisCollection();

            _initialized = true;
            ApplyAxisParamsToCard();
            return 0;
        }
        catch (Exception ex)
        {
            _logger?.Error($"正运动板卡初始化异常: {ex.Message}", ex);
            return -1;
        }
    }

    /// <summary>
    /// Each query is independent: a failed command, unparsable reply or out-of-range value leaves
    /// that count at its previous value. The axis count must be above 0, while DI and DO counts may
    /// be 0.
    /// </summary>
    private void QueryHardwareCounts()
    {
        if (TryQueryInt("?MAX_AXIS", out int axisCount) && axisCount > 0)
        {
            AxisCount = axisCount;
            _logger?.Info($"控制器轴数: {AxisCount}");
        }
        if (TryQueryInt("?IN_PORT_COUNT", out int diCount) && diCount >= 0)
        {
            DiCount = diCount;
            _logger?.Info($"控制器DI数量: {DiCount}");
        }
        if (TryQueryInt("?OUT_PORT_COUNT", out int doCount) && doCount >= 0)
        {
            DoCount = doCount;
            _logger?.Info($"控制器DO数量: {DoCount}");
        }
    }

    /// <summary>
    /// Sends the text command, reads the reply into a 256-character buffer, trims whitespace and
    /// parses an integer; for example, a reply of " 16\r\n" yields 16. A nonzero return code,
    /// non-numeric text or any exception gives false with value left at 0.
    /// </summary>
    private bool TryQueryInt(string command, out int value)
    {
        value = 0;
        try
        {
            var result = new StringBuilder(256);
            int ret = ZAux.ZAux_DirectCommand(_handle, command, result, 256);
            if (ret != 0) return false;
            string str = result.ToString().Trim();
            return int.TryParse(str, out value);
        }
        catch { return false; }
    }

    /// <summary>
    /// Returns 0 without an SDK call when not connected. The handle and flag are reset whatever the
    /// close code is, but an exception leaves both unchanged and returns -1.
    /// </summary>
    public int Close()
    {
        if (!_initialized) return 0;

        try
        {
            _logger?.Info($"关闭正运动板卡 {Name}");
            int result = ZAux.ZAux_Close(_handle);
            _handle = IntPtr.Zero;
            _initialized = false;
            return result;
        }
        catch (Exception ex)
        {
            _logger?.Error($"正运动板卡关闭异常: {ex.Message}", ex);
            return -1;
        }
    }

    /// <summary>
    /// Reports only the local flag (0 connected, -1 not) and does not query the controller.
    /// </summary>
    public int GetStatus()
    {
        return _initialized ? 0 : -1;
    }

    /// <summary>
    /// Closes only a connected card; the close result is discarded.
    /// </summary>
    public void Dispose()
    {
        if (_initialized) Close();
    }

    /// <summary>
    /// 该轴的脉冲当量（脉冲/mm）：取其 AxisParam.PulsePerMm，未设置（≤0）时用 PulseEquiv。
    /// </summary>
    private double AxisPulseEquiv(int axisNo) =>
        axisNo >= 0 && axisNo < _axisParams.Count && _axisParams[axisNo].PulsePerMm > 0 ? _axisParams[axisNo].PulsePerMm : PulseEquiv;

    /// <summary>
    /// Converts each configured axis from mm units to pulses and writes it; only axes present both
    /// on the controller and in the parameter list are touched, and an empty list writes nothing.
    /// </summary>
    private void ApplyAxisParamsToCard()
    {
        if (_axisParams.Count == 0) return;

        int axisCount = Math.Min(AxisCount, _axisParams.Count);
        for (int axis = 0; axis < axisCount; axis++)
        {
            var param = _axisParams[axis];
            double pulsePerMm = AxisPulseEquiv(axis);
            // Starting speed is clamped to at least 0, maximum speed to at least the starting
            // speed, and creep to at least 0.1 pulses/s before being capped by the maximum. For
            // example, at 1000 pulses/mm, a start of 5, maximum of 100 and home speed of 10 mm/s
            // give 5000, 100000 and 10000.
            double startingVelocity = Math.Max(0, param.StartingVelocity * pulsePerMm);
            double maxVelocity = Math.Max(startingVelocity, param.MaxVelocityMmPerSec * pulsePerMm);
            double creepVelocity = Math.Max(0.1, param.HomeVelocityMmPerSec * pulsePerMm);
            // A non-positive acceleration or deceleration falls back to DefaultAccel or
            // DefaultDecel, which are already in card units and are not multiplied.
            float acceleration = param.AccelerationMmPerSec2 > 0
                ? (float)(param.AccelerationMmPerSec2 * pulsePerMm)
                : DefaultAccel;
            float deceleration = param.DecelerationMmPerSec2 > 0
                ? (float)(param.DecelerationMmPerSec2 * pulsePerMm)
                : DefaultDecel;
            // Fast deceleration takes the larger of the two rates; for example, 2000 and 1500 give
            // 2000.
            float fastDecel = Math.Max(acceleration, deceleration);

            // A Type of 0 or less is sent as 7, and Units carries the pulses-per-mm factor. Soft
            // limits are scaled to pulses; for example, 300 mm at 1000 gives 300000.
            var cfg = new ZAxisCfg
            {
                AxisType = param.Type > 0 ? param.Type : 7,
                Units = (float)pulsePerMm,
                SoftLimitEnable = param.EnableSoftLimit,
                FsLimit = (float)(param.SoftLimitPositiveMm * pulsePerMm),
                RsLimit = (float)(param.SoftLimitNegativeMm * pulsePerMm),
                Accel = acceleration,
                Decel = deceleration,
                FastDec = fastDecel
            };

            // All four writes run in order even if an earlier one fails. Failures are only logged,
            // with each call's code, and the loop continues with the next axis.
            var results = new Dictionary<string, int>
            {
                ["ConfigureAxis"] = ConfigureAxis(axis, cfg),
                ["ZAux_Direct_SetLspeed"] = ZAux.ZAux_Direct_SetLspeed(_handle, axis, (float)startingVelocity),
                ["ZAux_Direct_SetSpeed"] = ZAux.ZAux_Direct_SetSpeed(_handle, axis, (float)maxVelocity),
                ["ZAux_Direct_SetCreep"] = ZAux.ZAux_Direct_SetCreep(_handle, axis, (float)Math.Min(creepVelocity, maxVelocity))
            };
            var failed = results.Where(x => x.Value != 0).ToArray();
            if (failed.Length > 0)
            {
                string summary = string.Join(", ", failed.Select(x => $"{x.Key}={x.Value}"));
                _logger?.Warn($"[ZMotion] 轴{axis} 写入 AxisParam 部分失败: {summary}");
            }
            else
            {
                _logger?.Info($"[ZMotion] 轴{axis} AxisParam已写入卡: PulsePerMm={param.PulsePerMm}, MaxVelocity={param.MaxVelocityMmPerSec}, HomeMode={param.HomeMode}, AlarmEnable={param.AlarmEnable}, HardLimitEnable={param.HardLimitEnable}, SoftLimit={param.EnableSoftLimit}");
            }
        }
    }

    /// <summary>
    /// Each profile value is multiplied by the axis's pulses per mm before it is written; for
    /// example, 12.5 mm at 1000 pulses/mm targets 12500. Only the move command's code is returned,
    /// and the profile writes before it do not change the result.
    /// </summary>
    public int AbsMove(int axisNo, double position, double startVelocity, double maxVelocity,
                      double acceleration, double deceleration)
    {
        if (!_initialized) return -1;

        try
        {
            _logger?.Debug($"[ZMotion] 轴{axisNo} 绝对运动 -> {position}mm, 速度={maxVelocity}mm/s");

            // 设置起始速度
            ZAux.ZAux_Direct_SetLspeed(_handle, axisNo, (float)(startVelocity * AxisPulseEquiv(axisNo)));

            // 设置速度
            ZAux.ZAux_Direct_SetSpeed(_handle, axisNo, (float)(maxVelocity * AxisPulseEquiv(axisNo)));

            // 设置加速度
            float accel = acceleration > 0 ? (float)(acceleration * AxisPulseEquiv(axisNo)) : DefaultAccel;
            ZAux.ZAux_Direct_SetAccel(_handle, axisNo, accel);

            // 设置减速度
            float decel = deceleration > 0 ? (float)(deceleration * AxisPulseEquiv(axisNo)) : DefaultDecel;
            ZAux.ZAux_Direct_SetDecel(_handle, axisNo, decel);

            // 执行绝对运动
            float targetPos = (float)(position * AxisPulseEquiv(axisNo));
            int result = ZAux.ZAux_Direct_Single_MoveAbs(_handle, axisNo, targetPos);

            if (result != 0)
            {
                _logger?.Warn($"[ZMotion] 绝对运动失败: {result}");
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger?.Error($"[ZMotion] 绝对运动异常: {ex.Message}", ex);
            return -1;
        }
    }

    /// <summary>
    /// Works like AbsMove, but the speed is taken as an absolute value, so only the sign of
    /// distance sets direction; for example, -3 mm at 1000 pulses/mm moves -3000 pulses.
    /// </summary>
    public int RelMove(int axisNo, double distance, double startVelocity, double maxVelocity,
                      double acceleration, double deceleration)
    {
        if (!_initialized) return -1;

        try
        {
            _logger?.Debug($"[ZMotion] 轴{axisNo} 相对运动 -> {distance}mm");

            // 设置速度参数
            ZAux.ZAux_Direct_SetLspeed(_handle, axisNo, (float)(startVelocity * AxisPulseEquiv(axisNo)));
            ZAux.ZAux_Direct_SetSpeed(_handle, axisNo, (float)(Math.Abs(maxVelocity) * AxisPulseEquiv(axisNo)));

            float accel = acceleration > 0 ? (float)(acceleration * AxisPulseEquiv(axisNo)) : DefaultAccel;
            ZAux.ZAux_Direct_SetAccel(_handle, axisNo, accel);

            float decel = deceleration > 0 ? (float)(deceleration * AxisPulseEquiv(axisNo)) : DefaultDecel;
            ZAux.ZAux_Direct_SetDecel(_handle, axisNo, decel);

            // 执行相对运动
            float dist = (float)(distance * AxisPulseEquiv(axisNo));
            int result = ZAux.ZAux_Direct_Single_Move(_handle, axisNo, dist);

            if (result != 0)
            {
                _logger?.Warn($"[ZMotion] 相对运动失败: {result}");
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger?.Error($"[ZMotion] 相对运动异常: {ex.Message}", ex);
            return -1;
        }
    }

    /// <summary>
    /// The sign of maxVelocity picks the direction, with 0 counting as positive; the speed sent is
    /// its magnitude. For example, -20 mm/s at 1000 pulses/mm gives direction -1 and speed 20000. A
    /// non-positive deceleration copies the already-scaled acceleration rather than DefaultDecel.
    /// </summary>
    public int JogMove(int axisNo, double startVelocity, double maxVelocity,
                      double acceleration, double deceleration)
    {
        if (!_initialized) return -1;

        try
        {
            int direction = maxVelocity >= 0 ? 1 : -1;
            _logger?.Debug($"[ZMotion] 轴{axisNo} JOG运动, 方向={direction}, 速度={maxVelocity}mm/s");

            ZAux.ZAux_Direct_SetLspeed(_handle, axisNo, (float)(startVelocity * AxisPulseEquiv(axisNo)));
            ZAux.ZAux_Direct_SetSpeed(_handle, axisNo, (float)(Math.Abs(maxVelocity) * AxisPulseEquiv(axisNo)));

            float accel = acceleration > 0 ? (float)(acceleration * AxisPulseEquiv(axisNo)) : DefaultAccel;
            float decel = deceleration > 0 ? (float)(deceleration * AxisPulseEquiv(axisNo)) : accel;
            ZAux.ZAux_Direct_SetAccel(_handle, axisNo, accel);
            ZAux.ZAux_Direct_SetDecel(_handle, axisNo, decel);

            int result = ZAux.ZAux_Direct_Single_Vmove(_handle, axisNo, direction);

            if (result != 0)
            {
                _logger?.Warn($"[ZMotion] JOG运动失败: {result}");
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger?.Error($"[ZMotion] JOG运动异常: {ex.Message}", ex);
            return -1;
        }
    }

    /// <summary>
    /// 内核 HomingMode → ZMC DATUM 模式，按回零方向区分正/负向。
    /// </summary>
    private static int ResolveZmHomeMode(int mode, int direction)
    {
        // Any direction of 0 or below counts as negative. Mode 0 ignores direction, modes 2 and 3
        // give the same codes (3 or 4), and any other mode yields -1; for example, mode 4 with
        // direction -1 gives 6.
        bool positive = direction > 0;
        return mode switch
        {
            0               => 0,
            1 when positive => 1,
            1               => 2,
            2 when positive => 3,
            2               => 4,
            3 when positive => 3,
            3               => 4,
            4 when positive => 5,
            4               => 6,
            _               => -1,
        };
    }

    /// <summary>
    /// Rejects an unmapped mode with -1 before anything is written to the card. offsetMm is only
    /// logged, and tracking starts only when the datum command returns 0.
    /// </summary>
    public int HomeMove(int axisNo, int mode, int direction, double velocity,
                       double acceleration, double deceleration, double offsetMm)
    {
        if (!_initialized) return -1;

        try
        {
            int zmMode = ResolveZmHomeMode(mode, direction);
            if (zmMode < 0)
            {
                _logger?.Warn($"[ZMotion] 轴{axisNo} 不支持回零模式 {mode}（{(HomingMode)mode}）");
                return -1;
            }

            _logger?.Debug($"[ZMotion] 轴{axisNo} 回零, 模式={mode}({(HomingMode)mode})→DATUM {zmMode}, 方向={direction}, 偏移={offsetMm}mm");
            // Comparing against double.Epsilon means any nonzero offset, however small, produces
            // the warning.
            if (Math.Abs(offsetMm) > double.Epsilon)
                _logger?.Warn($"[ZMotion] HomeMove 当前不支持安全同步应用回零偏移，已忽略 Offset={offsetMm}mm");

            // 设置回零参数：快回速度 + 爬行速度
            ZAux.ZAux_Direct_SetSpeed(_handle, axisNo, (float)(velocity * AxisPulseEquiv(axisNo)));
            // Creep is fixed at 10% of the homing speed. For example, 20 mm/s on an axis with 1000
            // pulses per mm gives 2000 pulses/s.
            ZAux.ZAux_Direct_SetCreep(_handle, axisNo, (float)(velocity * 0.1 * AxisPulseEquiv(axisNo)));

            // As in JogMove, a non-positive deceleration reuses the computed acceleration.
            float accel = acceleration > 0 ? (float)(acceleration * AxisPulseEquiv(axisNo)) : DefaultAccel;
            float decel = deceleration > 0 ? (float)(deceleration * AxisPulseEquiv(axisNo)) : accel;
            ZAux.ZAux_Direct_SetAccel(_handle, axisNo, accel);
            ZAux.ZAux_Direct_SetDecel(_handle, axisNo, decel);

            // 执行回零
            int result = ZAux.ZAux_Direct_Single_Datum(_handle, axisNo, zmMode);

            if (result != 0)
            {
                _logger?.Warn($"[ZMotion] 回零失败: {result}");
            }
            else
            {
                // Resets the homed flag and the Origin bit, so a home completed earlier does not
                // count while this one runs.
                StartHomeTracking(axisNo);
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger?.Error($"[ZMotion] 回零异常: {ex.Message}", ex);
            return -1;
        }
    }

    /// <summary>
    /// On success only the running home is abandoned; an axis that finished homing before keeps its
    /// homed state and Origin flag.
    /// </summary>
    public int AxisStop(int axisNo, double deceleration)
    {
        if (!_initialized) return -1;

        try
        {
            _logger?.Debug($"[ZMotion] 轴{axisNo} 减速停止");
            // Cancel mode 2 is the decelerating stop, and 3 (immediate) is used by AxisEStop. The
            // deceleration argument is not sent in either case.
            int result = ZAux.ZAux_Direct_Single_Cancel(_handle, axisNo, 2);

            if (result != 0)
            {
                _logger?.Warn($"[ZMotion] 停止失败: {result}");
            }
            else
            {
                // AbortHoming keeps _homed, unlike the full clear done after an emergency stop.
                AbortHoming(axisNo);
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger?.Error($"[ZMotion] 停止异常: {ex.Message}", ex);
            return -1;
        }
    }

    /// <summary>
    /// Uses cancel mode 3; on success all home tracking for the axis is cleared, so it reports no
    /// Origin until it is homed again.
    /// </summary>
    public int AxisEStop(int axisNo, double deceleration)
    {
        if (!_initialized) return -1;

        try
        {
            _logger?.Debug($"[ZMotion] 轴{axisNo} 急停");
            int result = ZAux.ZAux_Direct_Single_Cancel(_handle, axisNo, 3);

            if (result != 0)
            {
                _logger?.Warn($"[ZMotion] 急停失败: {result}");
            }
            else
            {
                ClearHomeTracking(axisNo);
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger?.Error($"[ZMotion] 急停异常: {ex.Message}", ex);
            return -1;
        }
    }

    /// <summary>
    /// Stops every axis with a single Rapidstop call in mode 3, and clears the home tracking of
    /// every axis only if that call returns 0.
    /// </summary>
    public int EmergencyStopAll()
    {
        if (!_initialized) return -1;

        _logger?.Warn("[ZMotion] 全局急停");
        int result = ZAux.ZAux_Direct_Rapidstop(_handle, 3);
        if (result == 0) ClearHomeTrackingAll();
        return result;
    }

    public int LineMove(int coordinateSystem, LineMoveRequest request)
    {
        if (!_initialized) return -1;
        // At least two axes are required, with one target per axis; otherwise -1 is returned
        // before any card call.
        if (request.Axes.Count != request.TargetPositions.Count || request.Axes.Count < 2) return -1;

        try
        {
            // Speed and acceleration are scaled with the first axis's pulses per mm even when
            // other axes use a different factor. A null or non-positive acceleration fails the is
            // > 0 pattern and falls back to DefaultAccel.
            float maxVel = (float)(request.Velocity.MaxVelocity * AxisPulseEquiv(request.Axes[0]));
            float accel = request.Velocity.Acceleration is > 0 ? (float)(request.Velocity.Acceleration.Value * AxisPulseEquiv(request.Axes[0])) : DefaultAccel;
            float decel = request.Velocity.Deceleration is > 0 ? (float)(request.Velocity.Deceleration.Value * AxisPulseEquiv(request.Axes[0])) : accel;

            int axisNo = request.Axes[0]; // 使用第一个轴作为参考
            ZAux.ZAux_Direct_SetSpeed(_handle, axisNo, maxVel);
            ZAux.ZAux_Direct_SetAccel(_handle, axisNo, accel);
            ZAux.ZAux_Direct_SetDecel(_handle, axisNo, decel);

            // 转换所有轴的坐标
            int[] axes = request.Axes.ToArray();
            // Each target is scaled by its own axis's factor; for example, axes [0,1] with factors
            // 1000 and 500 and targets [10,10] send [10000, 5000].
            float[] positions = request.TargetPositions.Select((p, i) => (float)(p * AxisPulseEquiv(request.Axes[i]))).ToArray();

            _logger?.Debug($"[ZMotion] 直线插补: 轴=[{string.Join(",", request.Axes)}], 位置=[{string.Join(",", request.TargetPositions)}], 速度={request.Velocity.MaxVelocity}mm/s");

            int result = ZAux.ZAux_Direct_MoveAbs(_handle, axes.Length, axes, positions);

            if (result != 0)
            {
                _logger?.Warn($"[ZMotion] 直线插补失败: {result}");
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger?.Error($"[ZMotion] 直线插补异常: {ex.Message}", ex);
            return -1;
        }
    }

    /// <summary>
    /// Sends the arc as a text program through ZAux_DirectCommand rather than a dedicated call. X
    /// values are scaled by AxisX's factor and Y values by AxisY's, the profile goes to AxisX, and
    /// the reply text is discarded, so only the return code is returned.
    /// </summary>
    public int ArcMove(int coordinateSystem, ArcMoveRequest request)
    {
        if (!_initialized) return -1;

        try
        {
            float maxVel = (float)(request.Velocity.MaxVelocity * AxisPulseEquiv(request.AxisX));
            float accel = request.Velocity.Acceleration is > 0 ? (float)(request.Velocity.Acceleration.Value * AxisPulseEquiv(request.AxisX)) : DefaultAccel;
            float decel = request.Velocity.Deceleration is > 0 ? (float)(request.Velocity.Deceleration.Value * AxisPulseEquiv(request.AxisX)) : accel;

            int axisNo = request.AxisX;
            ZAux.ZAux_Direct_SetSpeed(_handle, axisNo, maxVel);
            ZAux.ZAux_Direct_SetAccel(_handle, axisNo, accel);
            ZAux.ZAux_Direct_SetDecel(_handle, axisNo, decel);

            // For example, EndX 10 mm at 1000 pulses/mm becomes 10000, written as "10000.0000" by
            // the F4 format.
            float endX = (float)(request.EndX * AxisPulseEquiv(request.AxisX));
            float endY = (float)(request.EndY * AxisPulseEquiv(request.AxisY));
            float centerX = (float)(request.CenterX * AxisPulseEquiv(request.AxisX));
            float centerY = (float)(request.CenterY * AxisPulseEquiv(request.AxisY));
            // MOVECIRC takes the end point, then the centre; clockwise is sent as 1 and
            // counter-clockwise as 0 in the last argument.
            int dir = request.Clockwise ? 1 : 0;

            _logger?.Debug($"[ZMotion] 圆弧插补: 轴=[{request.AxisX},{request.AxisY}], 终点=({request.EndX},{request.EndY}), 圆心=({request.CenterX},{request.CenterY}), 方向={(request.Clockwise ? "CW" : "CCW")}, 速度={request.Velocity.MaxVelocity}mm/s");

            // 使用 MOVECIRC 命令执行圆弧
            string cmd = $"BASE({request.AxisX},{request.AxisY})\n" +
                        $"MOVECIRC({endX:F4},{endY:F4},{centerX:F4},{centerY:F4},{dir})";

            var cmdResult = new StringBuilder(256);
            int result = ZAux.ZAux_DirectCommand(_handle, cmd, cmdResult, 256);

            if (result != 0)
            {
                _logger?.Warn($"[ZMotion] 圆弧插补失败: {result}");
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger?.Error($"[ZMotion] 圆弧插补异常: {ex.Message}", ex);
            return -1;
        }
    }

    /// <summary>
    /// Uses the same validation, first-axis profile and ZAux_Direct_MoveAbs call as LineMove, with
    /// only the log text differing.
    /// </summary>
    public int MultiAxisAbsMove(MultiAxisMoveRequest request)
    {
        if (!_initialized) return -1;
        if (request.Axes.Count != request.TargetPositions.Count || request.Axes.Count < 2) return -1;

        try
        {
            float maxVel = (float)(request.Velocity.MaxVelocity * AxisPulseEquiv(request.Axes[0]));
            float accel = request.Velocity.Acceleration is > 0 ? (float)(request.Velocity.Acceleration.Value * AxisPulseEquiv(request.Axes[0])) : DefaultAccel;
            float decel = request.Velocity.Deceleration is > 0 ? (float)(request.Velocity.Deceleration.Value * AxisPulseEquiv(request.Axes[0])) : accel;

            int axisNo = request.Axes[0];
            ZAux.ZAux_Direct_SetSpeed(_handle, axisNo, maxVel);
            ZAux.ZAux_Direct_SetAccel(_handle, axisNo, accel);
            ZAux.ZAux_Direct_SetDecel(_handle, axisNo, decel);

            int[] axes = request.Axes.ToArray();
            float[] positions = request.TargetPositions.Select((p, i) => (float)(p * AxisPulseEquiv(request.Axes[i]))).ToArray();

            _logger?.Debug($"[ZMotion] 多轴绝对PTP: 轴=[{string.Join(",", request.Axes)}], 位置=[{string.Join(",", request.TargetPositions)}], 速度={request.Velocity.MaxVelocity}mm/s");

            int result = ZAux.ZAux_Direct_MoveAbs(_handle, axes.Length, axes, positions);

            if (result != 0)
            {
                _logger?.Warn($"[ZMotion] 多轴绝对运动失败: {result}");
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger?.Error($"[ZMotion] 多轴绝对运动异常: {ex.Message}", ex);
            return -1;
        }
    }

    /// <summary>
    /// TargetPositions are treated as distances from the current position and sent through
    /// ZAux_Direct_Move, with the same two-axis minimum and first-axis profile.
    /// </summary>
    public int MultiAxisRelMove(MultiAxisMoveRequest request)
    {
        if (!_initialized) return -1;
        if (request.Axes.Count != request.TargetPositions.Count || request.Axes.Count < 2) return -1;

        try
        {
            float maxVel = (float)(request.Velocity.MaxVelocity * AxisPulseEquiv(request.Axes[0]));
            float accel = request.Velocity.Acceleration is > 0 ? (float)(request.Velocity.Acceleration.Value * AxisPulseEquiv(request.Axes[0])) : DefaultAccel;
            float decel = request.Velocity.Deceleration is > 0 ? (float)(request.Velocity.Deceleration.Value * AxisPulseEquiv(request.Axes[0])) : accel;

            int axisNo = request.Axes[0];
            ZAux.ZAux_Direct_SetSpeed(_handle, axisNo, maxVel);
            ZAux.ZAux_Direct_SetAccel(_handle, axisNo, accel);
            ZAux.ZAux_Direct_SetDecel(_handle, axisNo, decel);

            int[] axes = request.Axes.ToArray();
            float[] distances = request.TargetPositions.Select((d, i) => (float)(d * AxisPulseEquiv(request.Axes[i]))).ToArray();

            _logger?.Debug($"[ZMotion] 多轴相对PTP: 轴=[{string.Join(",", request.Axes)}], 距离=[{string.Join(",", request.TargetPositions)}], 速度={request.Velocity.MaxVelocity}mm/s");

            int result = ZAux.ZAux_Direct_Move(_handle, axes.Length, axes, distances);

            if (result != 0)
            {
                _logger?.Warn($"[ZMotion] 多轴相对运动失败: {result}");
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger?.Error($"[ZMotion] 多轴相对运动异常: {ex.Message}", ex);
            return -1;
        }
    }

    /// <summary>
    /// Inverts status bit 0: set gives 0, clear gives 1. If the read fails, axisStatus stays 0, so
    /// status reads 1 alongside the nonzero return code.
    /// </summary>
    public int GetAxisDone(int axisNo, out int status)
    {
        status = 0;
        if (!_initialized) return -1;

        try
        {
            int axisStatus = 0;
            int result = ZAux.ZAux_Direct_GetAxisStatus(_handle, axisNo, ref axisStatus);

            // status: 1 = 已停止, 0 = 运动中
            status = (axisStatus & 0x01) != 0 ? 0 : 1;
            return result;
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// Returns the raw status word unmodified; NormalizeAxisStatus interprets it.
    /// </summary>
    public int GetAxisStatus(int axisNo, out int status)
    {
        status = 0;
        if (!_initialized) return -1;

        try
        {
            return ZAux.ZAux_Direct_GetAxisStatus(_handle, axisNo, ref status);
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// Home tracking is updated from the same raw word first, so Origin reflects this sample. Bits
    /// 1, 5, 6 and 7 map to flags, Origin comes from software tracking rather than a card bit, and
    /// bit 0 is not mapped. For example, 0x22 gives ServoReady | Positive.
    /// </summary>
    public MotionStatus NormalizeAxisStatus(int axisNo, int rawStatus)
    {
        RefreshHomeState(axisNo, rawStatus);

        var normalized = MotionStatus.None;
        if ((rawStatus & (1 << 1)) != 0) normalized |= MotionStatus.ServoReady;
        if ((rawStatus & (1 << 5)) != 0) normalized |= MotionStatus.Positive;
        if ((rawStatus & (1 << 6)) != 0) normalized |= MotionStatus.Negative;
        if ((rawStatus & (1 << 7)) != 0) normalized |= MotionStatus.ServoAlarm;
        if (IsHomed(axisNo)) normalized |= MotionStatus.Origin;
        return normalized;
    }

    /// <summary>
    /// Returns false only when the status or servo read fails; a disabled servo still returns true,
    /// with homed false. A failed servo read also clears tracking, so an uncertain axis is never
    /// left reporting homed.
    /// </summary>
    public bool TryGetHomeCompleted(int axisNo, out bool homed)
    {
        if (GetAxisStatus(axisNo, out var rawStatus) != 0)
        {
            homed = false;
            return false;
        }
        if (GetServo(axisNo, out var servoStatus) != 0)
        {
            homed = false;
            ClearHomeTracking(axisNo);
            return false;
        }
        if (servoStatus == 0)
        {
            // 轴已下电：回零状态无效，禁止残留 Done 冒充完成。
            ClearHomeTracking(axisNo);
            homed = false;
            return true;
        }

        RefreshHomeState(axisNo, rawStatus);
        homed = IsHomed(axisNo);
        return true;
    }

    /// <summary>
    /// The position is computed even when the read fails, in which case pos stays 0 and the result
    /// is 0 mm.
    /// </summary>
    public int GetPosition(int axisNo, out double position)
    {
        position = 0;
        if (!_initialized) return -1;

        try
        {
            float pos = 0;
            int result = ZAux.ZAux_Direct_GetDpos(_handle, axisNo, ref pos);
            // The card reports pulses. Dividing by the axis's pulses per mm gives mm; for example,
            // 25 000 / 1000 = 25 mm.
            position = pos / AxisPulseEquiv(axisNo);
            return result;
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// Converts millimetres to pulses before writing the position; for example, 2.5 mm at 1000
    /// pulses/mm writes 2500. Home tracking is left unchanged.
    /// </summary>
    public int SetPosition(int axisNo, double position)
    {
        if (!_initialized) return -1;

        try
        {
            float pos = (float)(position * AxisPulseEquiv(axisNo));
            return ZAux.ZAux_Direct_SetDpos(_handle, axisNo, pos);
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// Converts the card's pulses per second to mm/s with the same per-axis factor; for example,
    /// 5000 at 1000 gives 5 mm/s.
    /// </summary>
    public int GetSpeed(int axisNo, out double speed)
    {
        speed = 0;
        if (!_initialized) return -1;

        try
        {
            float spd = 0;
            int result = ZAux.ZAux_Direct_GetVpSpeed(_handle, axisNo, ref spd);
            speed = spd / AxisPulseEquiv(axisNo);
            return result;
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// A successful disable (status 0 or below) clears home tracking. Enabling again does not
    /// restore it, so the axis must be homed again.
    /// </summary>
    public int SetServo(int axisNo, int status)
    {
        if (!_initialized) return -1;

        try
        {
            _logger?.Debug($"[ZMotion] 轴{axisNo} 伺服使能: {status}");
            int ret = ZAux.ZAux_Direct_SetAxisEnable(_handle, axisNo, status);
            if (ret == 0 && status <= 0) ClearHomeTracking(axisNo);
            return ret;
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// Returns the raw enable state; TryGetHomeCompleted treats 0 as powered down.
    /// </summary>
    public int GetServo(int axisNo, out int status)
    {
        status = 0;
        if (!_initialized) return -1;

        try
        {
            return ZAux.ZAux_Direct_GetAxisEnable(_handle, axisNo, ref status);
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// The bounds check uses _homed, but _axes is also indexed; both arrays come from
    /// BuildAxisCollection with the same length. An out-of-range axis is ignored silently.
    /// </summary>
    private void StartHomeTracking(int axisNo)
    {
        if (axisNo < 0 || axisNo >= _homed.Length) return;
        _homing[axisNo] = true;
        _homed[axisNo] = false;
        _homeStartObserved[axisNo] = false;
        _axes[axisNo].Status &= ~MotionStatus.Origin;
    }

    /// <summary>
    /// Stops the homing sequence only; _homed and the Origin bit are left as they were.
    /// </summary>
    private void AbortHoming(int axisNo)
    {
        if (axisNo < 0 || axisNo >= _homing.Length) return;
        _homing[axisNo] = false;
        _homeStartObserved[axisNo] = false;
    }

    /// <summary>
    /// Covers every axis the controller reported, because _homing has AxisCount entries.
    /// </summary>
    private void ClearHomeTrackingAll()
    {
        for (int i = 0; i < _homing.Length; i++) ClearHomeTracking(i);
    }

    /// <summary>
    /// Full reset of the three flags plus the Origin bit on the axis object, so the next refresh
    /// cannot report the axis as homed.
    /// </summary>
    private void ClearHomeTracking(int axisNo)
    {
        if (axisNo < 0 || axisNo >= _homed.Length) return;
        _homed[axisNo] = false;
        _homing[axisNo] = false;
        _homeStartObserved[axisNo] = false;
        _axes[axisNo].Status &= ~MotionStatus.Origin;
    }

    /// <summary>
    /// Any out-of-range axis number, including before connection when the arrays are empty, counts
    /// as not homed.
    /// </summary>
    private bool IsHomed(int axisNo)
    {
        return axisNo >= 0 && axisNo < _homed.Length && _homed[axisNo];
    }

    /// <summary>
    /// A small state machine driven by each status sample. Once homing is armed, a sample with bit
    /// 0 set marks the start, and a later sample with it clear marks completion. For example, polls
    /// reading clear, set, clear end with the axis homed, while a first clear poll is ignored. A
    /// home that starts and finishes between two polls is not seen as complete and stays in the
    /// homing state.
    /// </summary>
    private void RefreshHomeState(int axisNo, int rawStatus)
    {
        if (axisNo < 0 || axisNo >= _homed.Length) return;
        // Bit 1 clear (servo not ready) drops all home tracking, so the axis reads as not homed
        // while the servo is off.
        if ((rawStatus & (1 << 1)) == 0)
        {
            ClearHomeTracking(axisNo);
            return;
        }

        // Axes not homing keep whatever homed state they already have.
        if (!_homing[axisNo]) return;

        if ((rawStatus & 0x01) != 0)
        {
            _homeStartObserved[axisNo] = true;
        }
        else if (_homeStartObserved[axisNo])
        {
            _homing[axisNo] = false;
            _homed[axisNo] = true;
            _homeStartObserved[axisNo] = false;
        }
    }

    /// <summary>
    /// The index is passed straight to the SDK with no check against DiCount; on a failed read the
    /// status stays 0.
    /// </summary>
    public int GetDi(int index, out int status)
    {
        status = 0;
        if (!_initialized) return -1;

        try
        {
            uint state = 0;
            int result = ZAux.ZAux_Direct_GetIn(_handle, index, ref state);
            status = (int)state;
            return result;
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// The value is cast to uint, so a negative number wraps; for example, -1 is sent as
    /// 4294967295.
    /// </summary>
    public int SetDo(int index, int value)
    {
        if (!_initialized) return -1;

        try
        {
            return ZAux.ZAux_Direct_SetOp(_handle, index, (uint)value);
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// Reads back the output state with the same zero-on-failure behaviour as GetDi.
    /// </summary>
    public int GetDo(int index, out int status)
    {
        status = 0;
        if (!_initialized) return -1;

        try
        {
            uint state = 0;
            int result = ZAux.ZAux_Direct_GetOp(_handle, index, ref state);
            status = (int)state;
            return result;
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// The raw reading is scaled with the channel's config or with null when none was supplied. A
    /// negative channel throws on the array index after the SDK read, and the catch turns that into
    /// -1.
    /// </summary>
    public int GetAd(int channel, out double value)
    {
        value = 0;
        if (!_initialized) return -1;

        try
        {
            float raw = 0;
            int result = ZAux.ZAux_Direct_GetAD(_handle, channel, ref raw);

            var adCfg = channel < _adConfigs.Length ? _adConfigs[channel] : null;
            value = AnalogScaler.RawToPhysical(raw, adCfg);

            return result;
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// Reads back the output value and scales it with the DA configs, using the same conversion as
    /// GetAd.
    /// </summary>
    public int GetDa(int channel, out double value)
    {
        value = 0;
        if (!_initialized) return -1;

        try
        {
            float raw = 0;
            int result = ZAux.ZAux_Direct_GetDA(_handle, channel, ref raw);

            var daCfg = channel < _daConfigs.Length ? _daConfigs[channel] : null;
            value = AnalogScaler.RawToPhysical(raw, daCfg);

            return result;
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// Applies the inverse conversion of GetDa using the same channel config, then narrows to float
    /// for the SDK.
    /// </summary>
    public int SetDa(int channel, double value)
    {
        if (!_initialized) return -1;

        try
        {
            var daCfg = channel < _daConfigs.Length ? _daConfigs[channel] : null;
            double raw = AnalogScaler.PhysicalToRaw(value, daCfg);
            return ZAux.ZAux_Direct_SetDA(_handle, channel, (float)raw);
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// Opens the controller by serial port number, then follows the same setup order as Initialize.
    /// A zero handle is also treated as a failed open.
    /// </summary>
    public int InitializeCom(uint comId)
    {
        try
        {
            _logger?.Info($"初始化正运动控制器 COM{comId}");

            int result = ZAux.ZAux_OpenCom(comId, out _handle);
            if (result != 0 || _handle == IntPtr.Zero)
            {
                _logger?.Error($"正运动控制器串口连接失败: 错误码={result}");
                return result;
            }

            // As in Initialize: query the controller's counts and rebuild the axes before the card
            // is marked initialized.
            QueryHardwareCounts();
            BuildAxisCollection();

            _initialized = true;
            ApplyAxisParamsToCard();

            return 0;
        }
        catch (Exception ex)
        {
            _logger?.Error($"正运动控制器初始化异常: {ex.Message}", ex);
            return -1;
        }
    }

    /// <summary>
    /// Runs a controller command with a 1024-character reply buffer; the reply text is returned
    /// even when the return code is nonzero.
    /// </summary>
    public int ExecuteCommand(string command, out string response)
    {
        response = string.Empty;
        if (!_initialized) return -1;

        try
        {
            var buffer = new StringBuilder(1024);
            int result = ZAux.ZAux_Execute(_handle, command, buffer, 1024);
            response = buffer.ToString();
            return result;
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// Axis type, units, acceleration, deceleration and fast deceleration are always written. Each
    /// input mapping is written only when it is 0 or higher, and soft limits only when enabled.
    /// Every write runs even after a failure; the code returned is the first failed entry as the
    /// dictionary enumerates it, 0 when all succeed, or -1 on an exception.
    /// </summary>
    public int ConfigureAxis(int axisNo, ZAxisCfg config)
    {
        if (!_initialized) return -1;

        try
        {
            _logger?.Info($"[ZMotion] 配置轴{axisNo}参数");

            var results = new Dictionary<string, int>
            {
                ["ZAux_Direct_SetAtype"] = ZAux.ZAux_Direct_SetAtype(_handle, axisNo, config.AxisType),
                ["ZAux_Direct_SetUnits"] = ZAux.ZAux_Direct_SetUnits(_handle, axisNo, config.Units),
                ["ZAux_Direct_SetAccel"] = ZAux.ZAux_Direct_SetAccel(_handle, axisNo, config.Accel),
                ["ZAux_Direct_SetDecel"] = ZAux.ZAux_Direct_SetDecel(_handle, axisNo, config.Decel),
                ["ZAux_Direct_SetFastDec"] = ZAux.ZAux_Direct_SetFastDec(_handle, axisNo, config.FastDec)
            };

            if (config.DatumIn >= 0) results["ZAux_Direct_SetDatumIn"] = ZAux.ZAux_Direct_SetDatumIn(_handle, axisNo, config.DatumIn);
            if (config.AlmIn >= 0) results["ZAux_Direct_SetAlmIn"] = ZAux.ZAux_Direct_SetAlmIn(_handle, axisNo, config.AlmIn);
            if (config.FwdIn >= 0) results["ZAux_Direct_SetFwdIn"] = ZAux.ZAux_Direct_SetFwdIn(_handle, axisNo, config.FwdIn);
            if (config.RevIn >= 0) results["ZAux_Direct_SetRevIn"] = ZAux.ZAux_Direct_SetRevIn(_handle, axisNo, config.RevIn);

            // With soft limits disabled no limit call is made, so FsLimit and RsLimit are not
            // sent.
            if (config.SoftLimitEnable)
            {
                results["ZAux_Direct_SetFsLimit"] = ZAux.ZAux_Direct_SetFsLimit(_handle, axisNo, config.FsLimit);
                results["ZAux_Direct_SetRsLimit"] = ZAux.ZAux_Direct_SetRsLimit(_handle, axisNo, config.RsLimit);
            }

            var failed = results.Where(x => x.Value != 0).ToArray();
            if (failed.Length > 0)
            {
                string summary = string.Join(", ", failed.Select(x => $"{x.Key}={x.Value}"));
                _logger?.Warn($"[ZMotion] 轴{axisNo} 配置轴参数部分失败: {summary}");
                return failed[0].Value;
            }

            return 0;
        }
        catch (Exception ex)
        {
            _logger?.Error($"[ZMotion] 配置轴参数异常: {ex.Message}", ex);
            return -1;
        }
    }

    /// <summary>
    /// Reads the same position register as GetPosition and converts it the same way.
    /// </summary>
    public int GetCommandPosition(int axisNo, out double position)
    {
        position = 0;
        if (!_initialized) return -1;

        try
        {
            float pos = 0;
            int result = ZAux.ZAux_Direct_GetDpos(_handle, axisNo, ref pos);
            position = pos / AxisPulseEquiv(axisNo);
            return result;
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>搜索局域网中可用的正运动控制器（基于控制器 SDK）</summary>
    public static string[] SearchControllers(uint timeoutMs = 500)
    {
        // The SDK return code is ignored and only the buffer is inspected. Entries are split on
        // ';' and ',' with empty pieces dropped, so "a;b," gives two entries. Only a missing
        // native library is caught; other exceptions propagate to the caller.
        try
        {
            var buffer = new StringBuilder(4096);
            ZAux.ZAux_SearchEthlist(buffer, 4096, timeoutMs);
            string result = buffer.ToString();
            if (string.IsNullOrEmpty(result)) return Array.Empty<string>();
            return result.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
        catch (DllNotFoundException)
        {
            return Array.Empty<string>();
        }
    }

    /// <summary>应用 I/O 通道命名</summary>
    public void ApplyChannelNames(IReadOnlyList<ChannelParam> diChannels,
                                  IReadOnlyList<ChannelParam> doChannels,
                                  IReadOnlyList<ChannelParam> aiChannels,
                                  IReadOnlyList<ChannelParam> aoChannels)
    {
    }

    /// <summary>
    /// Copies both lists into arrays so later changes to the caller's lists do not affect scaling;
    /// a null list clears all configs for that direction.
    /// </summary>
    public void ApplyAnalogCfg(IReadOnlyList<AnalogChannelCfg>? adConfigs,
                               IReadOnlyList<AnalogChannelCfg>? daConfigs)
    {
        _adConfigs = adConfigs?.ToArray() ?? Array.Empty<AnalogChannelCfg>();
        _daConfigs = daConfigs?.ToArray() ?? Array.Empty<AnalogChannelCfg>();
    }
}
