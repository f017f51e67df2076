/*
 * Reads each axis's position, speed, servo, status and done flag from a motion card and writes
 * them into the AxisState objects in the card's axis list. Both public entry points check the card
 * and bounds, then share one private worker. Each of the five reads updates its field only when
 * the card call returns 0, so a failed read keeps the previous value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Models;
using BRAVANIA.Motion.Enums;

namespace BRAVANIA.Motion.AdapterSupport;

/// <summary>
/// 从运动控制卡读取轴位置、速度、伺服、状态与运动完成标志，并写回轴状态对象。
/// </summary>
internal static class MotionCardStateRefresher
{
    /// <summary>
    /// 并行刷新卡上所有轴的状态；卡未初始化或无轴时不做任何事。
    /// </summary>
    public static void RefreshAll(IMotionCard card)
    {
        ArgumentNullException.ThrowIfNull(card);
        if (!card.IsInitialized || card.AxisCount <= 0)
        {
            return;
        }

        IReadOnlyList<IAxis> axes = card.Axes;
        // A card that also implements IAxisStatusNormalizer translates its own status codes.
        // Without it, the raw code is cast straight to MotionStatus.
        var normalizer = card as IAxisStatusNormalizer;
        int count = Math.Min(card.AxisCount, axes.Count);
        // Axes are read concurrently on the same card object. The count is the smaller of
        // AxisCount and the list length, so indexing stays in range.
        Parallel.For(0, count, axisNo => RefreshOne(card, axes, normalizer, axisNo));
    }

    /// <summary>
    /// 刷新单个轴的状态；卡未初始化或轴号越界时不做任何事。
    /// </summary>
    public static void RefreshOne(IMotionCard card, int axisNo)
    {
        ArgumentNullException.ThrowIfNull(card);
        if (!card.IsInitialized || axisNo < 0 || axisNo >= card.AxisCount)
        {
            return;
        }

        IReadOnlyList<IAxis> axes = card.Axes;
        // AxisCount and the axes list may differ in length, and this stops an out-of-range index.
        if (axisNo >= axes.Count)
        {
            return;
        }

        RefreshOne(card, axes, card as IAxisStatusNormalizer, axisNo);
    }

    private static void RefreshOne(IMotionCard card, IReadOnlyList<IAxis> axes, IAxisStatusNormalizer? normalizer, int axisNo)
    {
        // Entries that are not AxisState are skipped, and no card calls are made for them.
        if (axes[axisNo] is not AxisState state)
        {
            return;
        }

        if (card.GetPosition(axisNo, out double position) == 0)
        {
            state.PositionMm = position;
        }

        if (card.GetSpeed(axisNo, out double speed) == 0)
        {
            state.SpeedMmPerSec = speed;
        }

        if (card.GetServo(axisNo, out int servo) == 0)
        {
            state.IsServoOn = servo != 0;
        }

        if (card.GetAxisStatus(axisNo, out int rawStatus) == 0)
        {
            state.Status = normalizer != null
                ? normalizer.NormalizeAxisStatus(axisNo, rawStatus)
                : (MotionStatus)rawStatus;
        }

        if (card.GetAxisDone(axisNo, out int done) == 0)
        {
            // A done flag of 0 means the move has not finished, so the axis counts as moving.
            state.IsMoving = done == 0;
        }
    }
}
