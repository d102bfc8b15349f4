/*
 * Tests scene-level behaviour through Session scripts: a plain run of frames, the two FPS labels,
 * the version log for each device channel, the info texts and the avatar file picker. The picker
 * tests supply their answers through Console.SetIn. The line read from standard input becomes the
 * picked path, and an empty line cancels.
 */
using System;
using System.IO;
using Xunit;

public class SceneTests
{
    [Fact]
    public void SceneLoadsAndRunsWithoutAnException()
    {
        using (Session session = new Session())
        {
            string sOut = session.Run("frames 11\nshow");
            Assert.DoesNotContain("Exception", sOut);
            // With default frame timing the FPS label reads 60.
            Assert.Contains("label: FPS : 60", sOut);
            Assert.Contains("text FCText: Foot Constraint", sOut);
        }
    }

    [Fact]
    public void FpsCounterShowsBothRatesAndGetVersionLogsEachController()
    {
        using (Session session = new Session())
        {
            string sSample = "device -1 raw Hip_Accel 0 0 9.8 0 0 0 0 0 0\n";
            string sOut = session.Run("device -1 version 1.0.2 2.1.0 3.0.5\ndevice 0 version 1.0.7 2.1.1 3.0.6\n"
                + sSample + sSample + sSample + "frames 30 0.02\nshow\nclick Get Version\nframes 1");
            // Frames of 0.02 s give 1 / 0.02 = 50 on the FPS label; the Get Version click logs one
            // block per channel with its three versions.
            Assert.Contains("label: Thread FPS : 6\nlabel: FPS : 50", sOut);
            Assert.Contains("Channel -1\nTransponderVersion: 1.0.2 HubVersion: 2.1.0 MOTiVersion: 3.0.5\n"
                + "Channel 0\nTransponderVersion: 1.0.7 HubVersion: 2.1.1 MOTiVersion: 3.0.6", sOut);
        }
    }

    [Fact]
    public void InfoTextsAreShownHiddenAndSet()
    {
        using (Session session = new Session())
        {
            // fc-text sets the FCText line; fps-text sets FPSText while fps off hides it, and the
            // next run shows it again with the new text.
            string sOut = session.Run("info fc-text on\ninfo fps-text Frame 42\ninfo fps off\nshow");
            Assert.Contains("text FCText: Foot Constraint : On", sOut);
            Assert.DoesNotContain("FPSText", sOut);
            sOut = session.Run("info fps on\ninfo fc off\nshow");
            Assert.Contains("text FPSText: Frame 42", sOut);
            Assert.DoesNotContain("FCText", sOut);
        }
    }

    [Fact]
    public void PickerHandsOnTheChosenFile()
    {
        string sPath = Path.GetTempFileName();
        using (Session session = new Session())
        {
            Console.SetIn(new StringReader(sPath + "\n"));
            string sOut = session.Run("pick");
            Assert.Contains("Load Avatar\n  Accepted Files (fbx, vrm)\n  .fbx (fbx)\n  .vrm (vrm)\n  All Files (*)", sOut);
            Assert.Contains("Avatar selected: " + sPath, sOut);
        }
        File.Delete(sPath);
    }

    [Fact]
    public void CancellingThePickerSelectsNothingAndDestroysIt()
    {
        using (Session session = new Session())
        {
            // The empty first line cancels the direct picker call. The loader's GameObject then
            // compares false because it was destroyed, and the later pick prints nothing from that
            // callback.
            Console.SetIn(new StringReader("\n/nonexistent/b.fbx\n"));
            MOXIAvatarLoader loader = MOXIAvatarLoader.Create();
            loader.LoadModelFromFilePicker("Load Avatar", (path) => Console.WriteLine("selected"), null);
            Assert.False(loader.gameObject);
            string sOut = session.Run("pick");
            Assert.DoesNotContain("selected", sOut);
        }
    }
}
