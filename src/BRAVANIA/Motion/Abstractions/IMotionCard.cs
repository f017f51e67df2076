/*
 * Vendor-neutral contract for one motion card, made by IMotionCardFactory.CreateCard. Calls return
 * a vendor code, 0 meaning success, and ErrorMapper turns such a code into a MotionResult. The Get
 * methods hand back one value through an out parameter, while Axes is a list of IAxis views; the
 * example host calls RefreshAxes before reading Axes. Other abilities, such as interpolation,
 * multi-axis moves or named channels, come as separate interfaces a card may also implement.
 */
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 与厂商无关的运动控制卡（长度单位 mm，返回 0 表示成功，其余为厂商错误码）。
/// </summary>
public interface IMotionCard : IDisposable
{
    int CardId { get; }
    string Key { get; set; }
    string Name { get; set; }
    bool IsInitialized { get; }
    int AxisCount { get; }
    int DiCount { get; }
    int DoCount { get; }
    int AdCount { get; }
    int DaCount { get; }
    IReadOnlyList<IAxis> Axes { get; }
    IReadOnlyList<IDiPort> DiPorts { get; }
    IReadOnlyList<IDoPort> DoPorts { get; }
    IReadOnlyList<IAdPort> AdPorts { get; }
    IReadOnlyList<IDaPort> DaPorts { get; }
    IMotionErrorMapper ErrorMapper { get; }

    /// <summary>
    /// The example host calls this first and, on a nonzero code, prints ErrorMapper.ToResult for it
    /// and exits.
    /// </summary>
    int Initialize();
    int Close();
    int GetStatus();
    void ApplyAxisParams(IReadOnlyList<AxisParam> axisParams);
    void RefreshAxes();
    void RefreshAxis(int axisNo);

    int AbsMove(int axisNo, double position, double startVelocity, double maxVelocity, double acceleration, double deceleration);
    int RelMove(int axisNo, double distance, double startVelocity, double maxVelocity, double acceleration, double deceleration);
    int JogMove(int axisNo, double startVelocity, double maxVelocity, double acceleration, double deceleration);
    int HomeMove(int axisNo, int mode, int direction, double velocity, double acceleration, double deceleration, double offsetMm);
    int AxisStop(int axisNo, double deceleration);
    int AxisEStop(int axisNo, double deceleration);
    int EmergencyStopAll();

    int GetPosition(int axisNo, out double position);
    int SetPosition(int axisNo, double position);
    int GetSpeed(int axisNo, out double speed);
    int SetServo(int axisNo, int status);
    int GetServo(int axisNo, out int status);
    /// <summary>
    /// After a RelMove the example host polls this every 10 ms until the call fails, status turns
    /// nonzero or 5 s pass.
    /// </summary>
    int GetAxisDone(int axisNo, out int status);
    int GetAxisStatus(int axisNo, out int status);

    int GetDi(int index, out int status);
    int SetDo(int index, int value);
    int GetDo(int index, out int status);
    int GetAd(int channel, out double value);
    int GetDa(int channel, out double value);
    int SetDa(int channel, double value);
}
