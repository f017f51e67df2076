/*
 * Tests the card's error mapper. It must name its vendor and map raw codes 0 to 12 and -1 through
 * a fixed table, with any other code becoming UnknownError. ToResult must carry the mapped code
 * together with the raw code and the message unchanged.
 */
using BRAVANIA.Motion.Enums;
using Xunit;

namespace Plugin.Motion.ZMotion.Tests;

public class ErrorMapperTests
{
    [Fact]
    public void ErrorMapper_NamesTheVendor_AndTurnsACodeIntoAResult()
    {
        var mapper = TestHost.Factory().CreateCard().ErrorMapper;

        // Code 4 maps to ConnectionFailed, and the raw code and message pass through unchanged.
        var result = mapper.ToResult(4, "connect");

        Assert.Equal("ZMotion", mapper.Vendor);
        Assert.Equal((MotionErrorCode.ConnectionFailed, 4, "connect"), (result.Code, result.RawCode, result.Message));
    }

    [Fact]
    public void Map_FollowsTheTable_AndAnUnknownCodeIsUnknownError()
    {
        var mapper = TestHost.Factory().CreateCard().ErrorMapper;
        var expected = new Dictionary<int, MotionErrorCode>
        {
            [0] = MotionErrorCode.Success, [1] = MotionErrorCode.VendorError, [2] = MotionErrorCode.DeviceError,
            [3] = MotionErrorCode.InvalidArgument, [4] = MotionErrorCode.ConnectionFailed, [5] = MotionErrorCode.ExecuteFailed,
            [6] = MotionErrorCode.AxisError, [7] = MotionErrorCode.AxisLimitHit, [8] = MotionErrorCode.AxisAlarm,
            [9] = MotionErrorCode.OutputError, [10] = MotionErrorCode.OutputFailed, [11] = MotionErrorCode.OutputBusy,
            [12] = MotionErrorCode.NotInitialized, [-1] = MotionErrorCode.InternalError,
            [13] = MotionErrorCode.UnknownError, [-2] = MotionErrorCode.UnknownError,
        };

        // The codes 13 and -2 lie just outside the table on each side.
        Assert.All(expected, pair => Assert.Equal(pair.Value, mapper.Map(pair.Key)));
    }
}
