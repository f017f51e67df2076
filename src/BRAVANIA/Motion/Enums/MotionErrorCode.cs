/*
 * Platform codes IMotionErrorMapper.Map returns; Success is 0, the rest number up from 1 in order.
 */
namespace BRAVANIA.Motion.Enums;

/// <summary>
/// 平台统一运动错误码。
/// </summary>
public enum MotionErrorCode
{
    Success = 0,
    VendorError,
    DeviceError,
    InvalidArgument,
    ConnectionFailed,
    ExecuteFailed,
    AxisError,
    AxisLimitHit,
    AxisAlarm,
    OutputError,
    OutputFailed,
    OutputBusy,
    NotInitialized,
    InternalError,
    UnknownError,
}
