/*
 * Drives the debug overlay through Session command scripts and checks the printed show dump. Most
 * tests start from sCharts, which configures device -1, feeds one hip and one left-foot sample and
 * points both charts at them. They then vary the channel, chart scale, chart device or text
 * options. One test edits a chart line directly to check that frames without new data leave it
 * alone.
 */
using UnityEngine;
using Xunit;

public class DebugOverlayTests
{
    // Device state, then one sample per chart device, then Chart1 on the hip and Chart2 on the
    // left foot, both ACCEL_LEN.
    private const string sCharts = "frames 1\ndevice -1 status 21\ndevice -1 zero 5 10\ndevice -1 chair 0.45\n"
        + "device -1 floor 1\ndevice -1 radius 0.05\ndevice -1 contacts LFoot_Accel:0.5:0.02\ndebug on\nframes 1\n"
        + "device -1 raw Hip_Accel 3 4 0 0.1 0.2 0.3 0 0 0\ndevice -1 raw LFoot_Accel 0 6 8 0 0 0 0 0 0\n"
        + "device -1 gait LFoot_Accel 3\nframes 1\nselect Chart1Device 0\nselect Chart1Data 2\n"
        + "select Chart2Device 1\nselect Chart2Data 2\ntoggle ShowCharts on\nframes 1\n";
    /// <summary>
    /// Colours are compared in Unity's ToString form, so the expected line text embeds them exactly
    /// as printed.
    /// </summary>
    private static readonly string sWhite = Color.white.ToString();

    [Fact]
    public void OverlayShowsContactsChairFloorAndSkeleton()
    {
        using (Session session = new Session())
        {
            string sOut = session.Run(sCharts + "show");
            Assert.Contains("text Contact0: 03:0.500000  height : 0.020000\n", sOut);
            // Contact3 has no contact configured, so both of its values read zero and the row is
            // greyed.
            Assert.Contains("text Contact3: 00:0.000000  height : 0.000000  [grey]", sOut);
            Assert.Contains("text ChairText: Chair Height : 0.450000", sOut);
            Assert.Contains("ground: " + new Color(1, 0, 0, 0.5f), sOut);
            Assert.Contains("joints: 35 shown, 1 in contact", sOut);
        }
    }

    [Fact]
    public void ChartsDrawTheHistoryAndHoverReadsAFrame()
    {
        using (Session session = new Session())
        {
            string sOut = session.Run(sCharts + "show");
            Assert.Contains("line Chart1Z: (0.00, 10.00) " + sWhite + " (-2.00, 0.00) " + sWhite + " (-4.00, 0.00)", sOut);
            Assert.Contains("line Chart2Z: (0.00, 10.00) " + Color.red + " (-2.00, 0.00) " + sWhite, sOut);
            Assert.DoesNotContain("line Chart1X", sOut);

            // Hovering Chart1 reads its newest frame, whose hip sample 3, 4, 0 has length sqrt(9 +
            // 16) = 5.
            sOut = session.Run("mouse 399 300\npointer Chart1 enter\nframes 10\nshow");
            Assert.Contains("hover Chart1: frame 0", sOut);
            Assert.Contains("text Chart1HoverX: 5.000000", sOut);

            // With the per-axis data option and scale 5, the first points are the hip axes times
            // the scale: 3·5 = 15, 4·5 = 20, 0·5 = 0.
            sOut = session.Run("select Chart1Data 1\ntype Chart1Scale 5\nframes 1\nshow");
            Assert.Contains("line Chart1X: (0.00, 15.00)", sOut);
            Assert.Contains("line Chart1Y: (0.00, 20.00)", sOut);
            Assert.Contains("line Chart1Z: (0.00, 0.00)", sOut);
        }
    }

    [Fact]
    public void AnUnchangedFrameCounterNeitherShiftsNorRedraws()
    {
        using (Session session = new Session())
        {
            session.Run(sCharts);
            UGUILine line = session.host.charts[0].uiObjects.dataChartZ;
            // Overwriting the first point marks the line; if three more frames shifted or redrew
            // the chart, this value would be replaced.
            line.points[0] = new Vector2(7, 7);
            session.Run("frames 3");
            Assert.Equal(new Vector2(7, 7).ToString(), line.points[0].ToString());
            Assert.Equal(0, line.points[1].y);
        }
    }

    [Fact]
    public void ChannelBelowMinusTwoDetachesAndANonNumberLeavesTheChannel()
    {
        using (Session session = new Session())
        {
            string sOut = session.Run(sCharts + "type Channel -3\nframes 1\nshow");
            Assert.Contains("joints: 0 shown", sOut);
            Assert.DoesNotContain("text Contact0", sOut);
            // Channel 0's device would show its own chair height.
            sOut = session.Run("device 0 status 21\ndevice 0 chair 0.9\ntype Channel -1\ntype Channel abc\nframes 1\nshow");
            // The text abc leaves Channel at -1, so the skeleton returns and the chair text keeps
            // device -1's 0.45.
            Assert.Contains("joints: 35 shown", sOut);
            Assert.Contains("Chair Height : 0.450000", sOut);
        }
    }

    [Fact]
    public void ANonNumberScaleLeavesTheScale()
    {
        using (Session session = new Session())
        {
            string sOut = session.Run(sCharts + "type Chart1Scale abc\nframes 1\nshow");
            // The text abc is rejected, so the default scale of 10 stays.
            Assert.Equal(10.0f, session.host.charts[0].dataScale);
            Assert.Contains("line Chart1Z: (0.00, 10.00)", sOut);
        }
    }

    [Fact]
    public void TheLastDeviceOptionHidesTheChartAndDisableHidesTheContactRowsAndContactInfoShowsThem()
    {
        using (Session session = new Session())
        {
            // Device option 3 is the last entry and hides Chart1 only; TextInfo 1 hides the
            // contact rows until TextInfo 0 brings them back.
            string sOut = session.Run(sCharts + "select Chart1Device 3\nselect TextInfo 1\nframes 1\nshow");
            Assert.DoesNotContain("line Chart1Z", sOut);
            Assert.Contains("line Chart2Z", sOut);
            Assert.DoesNotContain("text Contact0", sOut);
            sOut = session.Run("select TextInfo 0\nshow");
            Assert.Contains("text Contact0", sOut);
        }
    }
}
