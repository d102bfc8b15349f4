/*
 * Tests glove input that arrives as VMC bone rotations over OSC and reaches both the gloves
 * component and the device. A running device starts the OSC server on port 39540. vmc commands or
 * Host.SendOsc deliver bone messages, later frames apply them, and finger prints the gloves and
 * device rotation of one bone. Other tests cover the gloves switch, moving the port, and palm and
 * align-test setup.
 */
using uOSC;
using UnityEngine;
using Xunit;

public class GlovesTests
{
    private const string sRunning = "device -1 status 21\nframes 2\n";

    [Fact]
    public void FingerRotationsReachTheDeviceRelativeToTheWrist()
    {
        using (Session session = new Session())
        {
            // Proximal gets a 90° turn about Z; Distal, with no message of its own, reports the
            // same world rotation, and RightIndexProximal stays at identity.
            string sOut = session.Run(sRunning + "vmc LeftIndexProximal 0 0 0.7071068 0.7071068\nframes 2\n"
                + "finger LeftIndexDistal\nfinger RightIndexProximal\n"
                + "rotate LeftHand 0 0.7071068 0 0.7071068\nframes 1\nfinger LeftIndexProximal");
            Assert.Contains("Server Start 39540", sOut);
            Assert.Contains("LeftIndexDistal (LINDEX3) gloves (0.0000, 0.0000, 0.7071, 0.7071) device (0.0000, 0.0000, 0.7071, 0.7071)", sOut);
            Assert.Contains("RightIndexProximal (RINDEX1) gloves (0.0000, 0.0000, 0.0000, 1.0000) device (0.0000, 0.0000, 0.0000, 1.0000)", sOut);
            // With the wrist turned 90° about Y (s = 0.7071), hand × finger = (0, s, 0, s)·(0, 0,
            // s, s) gives w = s² = 0.5 and vector (s², s², s²), hence (0.5, 0.5, 0.5, 0.5).
            Assert.Contains("LeftIndexProximal (LINDEX1) gloves (0.5000, 0.5000, 0.5000, 0.5000) device (0.5000, 0.5000, 0.5000, 0.5000)", sOut);
        }
    }

    [Fact]
    public void UnknownBonesAndNonFloatArgumentsAreDropped()
    {
        using (Session session = new Session())
        {
            // LeftPinky is not a bone the gloves map, and the OSC message below carries ints
            // rather than floats; both must be ignored without throwing, leaving identity.
            session.Run(sRunning + "vmc LeftPinky 0 0 1 0");
            Host.SendOsc(39540, "/VMC/Ext/Bone/Pos", "LeftIndexProximal", 0, 0, 0, 0, 0, 1, 0);
            string sOut = session.Run("frames 2\nfinger LeftIndexProximal");
            Assert.Contains("gloves (0.0000, 0.0000, 0.0000, 1.0000) device (0.0000, 0.0000, 0.0000, 1.0000)", sOut);
            Assert.DoesNotContain("Exception", sOut);
        }
    }

    [Fact]
    public void GlovesOffDisablesTheComponentAndItsServer()
    {
        using (Session session = new Session())
        {
            // Switching gloves off before the first frames keeps the server from starting.
            session.host.controller.mxBeUseGloves = false;
            string sOut = session.Run(sRunning + "finger LeftIndexProximal");
            Assert.False(session.host.gloves.enabled);
            Assert.False(session.host.gloves.GetComponent<uOscServer>().enabled);
            Assert.DoesNotContain("Server Start", sOut);
            Assert.Contains("gloves none device none", sOut);
        }
    }

    [Fact]
    public void UpdatePortMovesTheServer()
    {
        using (Session session = new Session())
        {
            // Changing the port stops the server on 39540 and starts it on 39541, and the next
            // rotation is read from the new port.
            string sOut = session.Run(sRunning + "port 39541\nvmc LeftIndexProximal 0 0.7071068 0 0.7071068\nframes 2\nfinger LeftIndexProximal");
            Assert.Contains("Server Stop 39540\nServer Start 39541", sOut);
            Assert.Contains("gloves (0.0000, 0.7071, 0.0000, 0.7071)", sOut);
            Assert.Equal(39541, session.host.controller.mxGlovesPort);
        }
    }

    [Fact]
    public void PalmsTurnToTheAvatarsHandsAtSetup()
    {
        using (Session session = new Session())
        {
            session.Run("rotate LeftHand 0 0.7071068 0 0.7071068\nframes 1");
            Quaternion hand = session.host.objects["LeftHand"].transform.rotation;
            Quaternion palm = session.host.objects["LeftPalm"].transform.rotation;
            Assert.True((hand * Vector3.forward - palm * Vector3.forward).magnitude < 1e-4f);
            Assert.True((hand * Vector3.up - palm * Vector3.up).magnitude < 1e-4f);
            Assert.Equal(Quaternion.identity.ToString(), session.host.objects["RightPalm"].transform.rotation.ToString());
        }
    }

    [Fact]
    public void AlignTestFollowsThePartnersLocalRotation()
    {
        using (Session session = new Session())
        {
            string sOut = session.Run("rotate src22 0 0.7071068 0 0.7071068\nframes 1\npose src11\npose src1");
            Assert.Contains("src11 local (0.5000, 0.5000, -0.5000, 0.5000)", sOut);
            Assert.Contains("src1 local (0.7071, 0.0000, 0.0000, 0.7071)", sOut);
        }
    }
}
