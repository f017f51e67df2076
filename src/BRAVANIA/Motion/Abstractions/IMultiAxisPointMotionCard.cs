/*
 * Card capability for point moves of several axes together, absolute or relative, from one
 * request.
 */
using BRAVANIA.Motion.Requests;

namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 支持多轴同时点位运动的运动控制卡。
/// </summary>
public interface IMultiAxisPointMotionCard
{
    int MultiAxisAbsMove(MultiAxisMoveRequest request);
    int MultiAxisRelMove(MultiAxisMoveRequest request);
}
