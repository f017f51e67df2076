/*
 * Tests coordinated moves: a two-axis line, two arcs, and multi-axis absolute and relative moves.
 * It also checks that such requests are refused when they have one axis or a different number of
 * targets. Each test connects through TestHost.Connect, so the axes start at zero, then waits for
 * the axes to stop and reads their positions in millimetres.
 */
using BRAVANIA.Motion.Requests;
using Xunit;
using static Plugin.Motion.ZMotion.Tests.TestHost;

namespace Plugin.Motion.ZMotion.Tests;

public class InterpolationTests
{
    /// <summary>
    /// This shared profile sets only the max velocity, so the moves end well inside WaitStopped's 3
    /// s limit.
    /// </summary>
    private static readonly VelocityProfile Fast = new() { MaxVelocity = 500 };

    [Fact]
    public void LineMove_TakesBothAxesToTheTargets()
    {
        using var card = Connect();

        // The move runs from (0, 0) to (30, 40) on both axes together.
        Assert.Equal(0, card.LineMove(0, new LineMoveRequest { Axes = new[] { 0, 1 }, TargetPositions = new[] { 30.0, 40.0 }, Velocity = Fast }));
        WaitStopped(card, 0, 1);

        card.GetPosition(0, out double x);
        card.GetPosition(1, out double y);
        Assert.Equal((30.0, 40.0), (Math.Round(x, 3), Math.Round(y, 3)));
    }

    [Fact]
    public void ArcMove_ClockwiseOut_CounterClockwiseBack_BothOverTheUpperHalf()
    {
        using var card = Connect();
        // The centre and end are relative to the start. The first arc starts at (0, 0), so its
        // centre is (10, 0) and it ends at (20, 0). The return arc starts at (20, 0), so 20 - 10
        // puts its centre at (10, 0) and 20 - 20 ends it at 0. Both arcs have radius 10.
        var there = new ArcMoveRequest { AxisX = 0, AxisY = 1, CenterX = 10, CenterY = 0, EndX = 20, EndY = 0, Clockwise = true, Velocity = Fast };
        var back = new ArcMoveRequest { AxisX = 0, AxisY = 1, CenterX = -10, CenterY = 0, EndX = -20, EndY = 0, Clockwise = false, Velocity = Fast };

        foreach (var (request, expectedX) in new[] { (there, 20.0), (back, 0.0) })
        {
            Assert.Equal(0, card.ArcMove(0, request));
            double highest = 0;
            var deadline = DateTime.UtcNow.AddSeconds(3);
            // The loop polls axis 0 and keeps the highest Y it sees. It ends on a query error,
            // when the axis is done, or after 3 s.
            while (card.GetAxisDone(0, out int done) == 0 && done == 0 && DateTime.UtcNow < deadline)
            {
                card.GetPosition(1, out double y);
                highest = Math.Max(highest, y);
            }

            card.GetPosition(0, out double endX);
            card.GetPosition(1, out double endY);
            Assert.Equal((expectedX, 0.0), (Math.Round(endX, 3), Math.Round(endY, 3)));
            // With radius 10 the peak Y is 10; polling can miss the exact top, so down to 9 is
            // accepted.
            Assert.InRange(highest, 9, 10.001);
        }
    }

    [Fact]
    public void MultiAxisMoves_AbsoluteThenRelative()
    {
        using var card = Connect();

        // The axes move to 5 and -5, and the relative move then adds 1 to each, giving 6 and -4.
        Assert.Equal(0, card.MultiAxisAbsMove(new MultiAxisMoveRequest { Axes = new[] { 2, 3 }, TargetPositions = new[] { 5.0, -5.0 }, Velocity = Fast }));
        WaitStopped(card, 2, 3);
        Assert.Equal(0, card.MultiAxisRelMove(new MultiAxisMoveRequest { Axes = new[] { 2, 3 }, TargetPositions = new[] { 1.0, 1.0 }, Velocity = Fast }));
        WaitStopped(card, 2, 3);

        card.GetPosition(2, out double a);
        card.GetPosition(3, out double b);
        Assert.Equal((6.0, -4.0), (Math.Round(a, 3), Math.Round(b, 3)));
    }

    [Fact]
    public void InterpolationAndMultiAxisCalls_RefuseOneAxisOrMismatchedCounts()
    {
        using var card = Connect();
        (int[] Axes, double[] Targets)[] bad = { (new[] { 0 }, new[] { 1.0 }), (new[] { 0, 1 }, new[] { 1.0 }) };

        // The bad cases are a single axis, and two axes with only one target.
        foreach (var (axes, targets) in bad)
        {
            Assert.Equal(-1, card.LineMove(0, new LineMoveRequest { Axes = axes, TargetPositions = targets, Velocity = Fast }));
            Assert.Equal(-1, card.MultiAxisAbsMove(new MultiAxisMoveRequest { Axes = axes, TargetPositions = targets, Velocity = Fast }));
            Assert.Equal(-1, card.MultiAxisRelMove(new MultiAxisMoveRequest { Axes = axes, TargetPositions = targets, Velocity = Fast }));
        }

        card.GetAxisDone(0, out int done);
        // Axis 0 still reports done, so none of the refused calls started motion.
        Assert.Equal(1, done);
    }
}
