/*
 * Maps ZMotion's raw integer return codes to the platform's MotionErrorCode values. Because Map is
 * virtual, the inherited ToResult also uses this table rather than the base zero/non-zero mapping.
 */
using BRAVANIA.Motion.AdapterSupport;
using BRAVANIA.Motion.Enums;

namespace Plugin.Motion.ZMotion.Drivers;

/// <summary>
/// ZMotion 错误码映射到平台统一错误码的适配器。
/// </summary>
internal sealed class ZMotionErrorMapper : MotionErrorMapperBase
{
    /// <summary>
    /// 厂商名称。
    /// </summary>
    public override string Vendor => "ZMotion";

    /// <summary>
    /// 按 ZMotion 错误码表映射到平台错误码。
    /// </summary>
    public override MotionErrorCode Map(int rawCode)
    {
        // Only 0–12 and −1 have entries. Any other code, such as 13 or −2, becomes UnknownError.
        return rawCode switch
        {
            0 => MotionErrorCode.Success,
            1 => MotionErrorCode.VendorError,
            2 => MotionErrorCode.DeviceError,
            3 => MotionErrorCode.InvalidArgument,
            4 => MotionErrorCode.ConnectionFailed,
            5 => MotionErrorCode.ExecuteFailed,
            6 => MotionErrorCode.AxisError,
            7 => MotionErrorCode.AxisLimitHit,
            8 => MotionErrorCode.AxisAlarm,
            9 => MotionErrorCode.OutputError,
            10 => MotionErrorCode.OutputFailed,
            11 => MotionErrorCode.OutputBusy,
            12 => MotionErrorCode.NotInitialized,
            -1 => MotionErrorCode.InternalError,
            _ => MotionErrorCode.UnknownError,
        };
    }
}
