/*
 * Drives the finger bones of a MOXIController from glove data received over OSC. Start maps the
 * transforms under a local hand rig onto a fixed list of thirty finger bones, creates the OSC
 * server, and subscribes to the controller's before-setup and before-update events. ProcessMessage
 * stores the latest rotation for each bone from incoming bone messages. On each before-update
 * event, those rotations are written onto the rig, combined with the current wrist rotation, and
 * pushed to the native MOXI layer per finger device. Setup captures the reference poses these
 * calculations depend on and gates all per-frame work through isAvatarValid.
 */
using System.Collections.Generic;
using UnityEngine;
using MOXI;
using uOSC;
using UnityEngine.Events;

public class MOXIGlovesController : MonoBehaviour
{
    /// <summary>
    /// This is only the Inspector default; Start and Setup replace it with the controller's
    /// mxGlovesPort when a controller is present.
    /// </summary>
    public int port = 39540;
    public MOXIController mxController = null;
    private Animator targetAvatar = null;

    private uOscServer server;
    /// <summary>
    /// Caches bone-name parses, including failures stored as LastBone, so each distinct incoming
    /// name is parsed only once.
    /// </summary>
    private Dictionary<string, HumanBodyBones> HumanBodyBonesTable = new Dictionary<string, HumanBodyBones>();
    /// <summary>
    /// Holds the latest received value per bone; each message overwrites the previous one.
    /// </summary>
    private Dictionary<HumanBodyBones, Vector3> HumanBodyBonesPositionTable = new Dictionary<HumanBodyBones, Vector3>();
    private Dictionary<HumanBodyBones, Quaternion> HumanBodyBonesRotationTable = new Dictionary<HumanBodyBones, Quaternion>();

    public Transform vrmHand;
    VrmHandObjects vrmHandComponent = null;
    public bool debugVRMHand = false;

    /// <summary>
    /// Three bones per finger, left hand then right, thumb to little finger; Start assigns rig
    /// transforms to these entries in exactly this order.
    /// </summary>
    private HumanBodyBones[] handBones = new HumanBodyBones[]
    {
        HumanBodyBones.LeftThumbProximal, HumanBodyBones.LeftThumbIntermediate, HumanBodyBones.LeftThumbDistal,
        HumanBodyBones.LeftIndexProximal, HumanBodyBones.LeftIndexIntermediate, HumanBodyBones.LeftIndexDistal,
        HumanBodyBones.LeftMiddleProximal, HumanBodyBones.LeftMiddleIntermediate, HumanBodyBones.LeftMiddleDistal,
        HumanBodyBones.LeftRingProximal, HumanBodyBones.LeftRingIntermediate, HumanBodyBones.LeftRingDistal,
        HumanBodyBones.LeftLittleProximal, HumanBodyBones.LeftLittleIntermediate, HumanBodyBones.LeftLittleDistal,

        HumanBodyBones.RightThumbProximal, HumanBodyBones.RightThumbIntermediate, HumanBodyBones.RightThumbDistal,
        HumanBodyBones.RightIndexProximal, HumanBodyBones.RightIndexIntermediate, HumanBodyBones.RightIndexDistal,
        HumanBodyBones.RightMiddleProximal, HumanBodyBones.RightMiddleIntermediate, HumanBodyBones.RightMiddleDistal,
        HumanBodyBones.RightRingProximal, HumanBodyBones.RightRingIntermediate, HumanBodyBones.RightRingDistal,
        HumanBodyBones.RightLittleProximal, HumanBodyBones.RightLittleIntermediate, HumanBodyBones.RightLittleDistal 
    };
    private Dictionary<HumanBodyBones, Transform> avatarHandMapping = new Dictionary<HumanBodyBones, Transform>();
    /// <summary>
    /// Maps each finger bone to its rig transform plus its default local and world rotations; it is
    /// filled in Start, and the world rotation is refreshed in Setup.
    /// </summary>
    private Dictionary<HumanBodyBones, HandBoneData> vrmHandMapping = new Dictionary<HumanBodyBones, HandBoneData>();

    private Dictionary<HumanBodyBones, Quaternion> defaultRot = new Dictionary<HumanBodyBones, Quaternion>();
    /// <summary>
    /// Holds the last rotation computed per finger device in BeforeLateUpdate, read back through
    /// TryGetFingerQuaternion.
    /// </summary>
    private Dictionary<eDeviceID, Quaternion> resultHandRotation = new Dictionary<eDeviceID, Quaternion>();

    private float[] tempRotationBuffer = new float[4];

    /// <summary>
    /// Per rig bone: the transform, its local rotation at Start, and a world rotation used as the
    /// reference pose in BeforeLateUpdate.
    /// </summary>
    public class HandBoneData
    {
        public Transform bone = null;
        public Quaternion defaultLocalRot = Quaternion.identity;
        public Quaternion defaultRot = Quaternion.identity;
    }

    private Vector3 pos;
    private Quaternion rot;
    
    /// <summary>
    /// Wrist world rotations captured in Setup; BeforeLateUpdate measures wrist motion relative to
    /// these.
    /// </summary>
    private Quaternion leftInitRotation;
    private Quaternion rightInitRotation;

    private bool isAvatarValid = false;
    void Start()
    {
        if (mxController == null)
        {
            mxController = GetComponent<MOXIController>();
        }

        // find children
        if (vrmHand == null)
        {
            // Falls back to the first child of this object as the hand rig.
            vrmHand = this.transform.GetChild(0);
        }
        // hand componnet
        if (vrmHand != null)
        {
            vrmHandComponent = vrmHand.GetComponent<VrmHandObjects>();
        }

        // avatar mapping
        vrmHandMapping.Clear();
        List<Transform> lstVrmHandChildren = new List<Transform>();
        // Collects descendants depth-first, each parent before its children, so a finger chain of
        // proximal, intermediate and distal transforms lands in that order; the direct children of
        // vrmHand are not included.
        foreach (Transform child in vrmHand)
        {
            lstVrmHandChildren.AddRange(GetAllChild(child));
        }
        for (int i = 0; i < lstVrmHandChildren.Count; i++)
        {
            // Transforms beyond the thirty entries of handBones are ignored. If there are fewer,
            // the remaining hand bones stay unmapped, and the indexers in Setup and
            // BeforeLateUpdate throw for them.
            if (i >= handBones.Length) break;

            HandBoneData oHandBoneData = new HandBoneData();
            oHandBoneData.bone = lstVrmHandChildren[i];
            oHandBoneData.defaultLocalRot = lstVrmHandChildren[i].localRotation;
            oHandBoneData.defaultRot = lstVrmHandChildren[i].rotation;
            vrmHandMapping.Add(handBones[i], oHandBoneData);
        }

        // server setup
        server = GetComponent<uOscServer>();
        if (server == null)
        {
            server = gameObject.AddComponent<uOscServer>();
        }
        // The server stays off until Setup enables it.
        server.enabled = false;
        if(mxController != null)
        {
            port = mxController.mxGlovesPort;
        }
        server.port = port;
        server.onDataReceived.AddListener(OnDataReceived);
        server.onServerStarted.AddListener((a) =>
        {
            Debug.Log("Server Start " + a.ToString());
        });
        server.onServerStopped.AddListener((a) =>
        {
            Debug.Log("Server Stop " + a.ToString());
        });

        if (mxController != null)
        {
            // These subscriptions drive the per-frame update and the automatic Setup call; without
            // a controller, neither happens.
            mxController.mxBeforeUpdate.AddListener(BeforeLateUpdate);
            mxController.mxBeforeSetupAvatar.AddListener(BeforeSetupAvatar);
        }
    }

    /// <summary>
    /// Re-captures reference poses and enables the server. isAvatarValid starts false and becomes
    /// true only if every step completes, which is what lets BeforeLateUpdate run.
    /// </summary>
    public void Setup()
    {
        isAvatarValid = false;
        if(mxController == null || mxController.mxBeUseGloves == false)
        {
            enabled = false;
            server.enabled = false;
            return;
        }

        server.port = mxController.mxGlovesPort;

        if (enabled == false)
        {
            enabled = false;
            server.enabled = false;
        }

        server.enabled = true;

        if (mxController.mxTargetAvatar != null)
        {
            cDeviceBone oLeftDevice = mxController.FindDeviceBone(eDeviceID.LWRIST);
            cDeviceBone oRightDevice = mxController.FindDeviceBone(eDeviceID.RWRIST);
            // Without both wrist devices, Setup leaves isAvatarValid false, so BeforeLateUpdate
            // does nothing.
            if (oLeftDevice == null || oRightDevice == null) return;
            // The world rotations of the MOXI wrist bones at setup time become the zero point for
            // wrist motion.
            leftInitRotation = oLeftDevice.bone.rotation;
            rightInitRotation = oRightDevice.bone.rotation;
            
            foreach (HumanBodyBones bone in handBones)
            {
                // Rig bones return to their Start-time local rotations before the hand orientation
                // and reference rotations are taken, so repeated Setup calls start from the same
                // pose.
                vrmHandMapping[bone].bone.localRotation = vrmHandMapping[bone].defaultLocalRot;

                Transform oMxBone = mxController.FindDeviceBone(MOXICFunction.HUMAN_BONE_TO_MOXI_DEVICE[bone]).bone;
                // A missing MOXI bone ends Setup here, with isAvatarValid still false.
                if (oMxBone == null) return;
                defaultRot[bone] = oMxBone.rotation;
            }
            // Orients each rig hand to the controller's finger and thumb directions; the reference
            // world rotations are read only after this, so they include that orientation.
            vrmHandComponent.MappingHandRotation(false, mxController.RightFingerDiection, mxController.RightThumbDiection);
            vrmHandComponent.MappingHandRotation(true, mxController.LeftFingerDiection, mxController.LeftThumbDiection);
            foreach(var bone in handBones)
            {
                vrmHandMapping[bone].defaultRot = vrmHandMapping[bone].bone.rotation;
            }
        }

        isAvatarValid = true;

        return;
    }

    private List<Transform> GetAllChild(Transform parent)
    {
        List<Transform> lstChildren = new List<Transform>();
        foreach (Transform child in parent)
        {
            lstChildren.Add(child);
            lstChildren.AddRange(GetAllChild(child));
        }
        return lstChildren;
    }

    void OnDataReceived(Message message)
    {
        ProcessMessage(ref message);
    }

    /// <summary>
    /// Accepts only the bone address carrying a name, three position floats and a quaternion as x,
    /// y, z, w; other addresses and mistyped values are dropped.
    /// </summary>
    void ProcessMessage(ref Message message)
    {
        // BONE
        if(message.address == "/VMC/Ext/Bone/Pos" && message.values[0] is string && message.values[1] is float && message.values[2] is float && message.values[3] is float &&
            message.values[4] is float && message.values[5] is float && message.values[6] is float && message.values[7] is float)
        {
            string boneName = (string)message.values[0];
            pos.x = (float)message.values[1];
            pos.y = (float)message.values[2];
            pos.z = (float)message.values[3];
            rot.x = (float)message.values[4];
            rot.y = (float)message.values[5];
            rot.z = (float)message.values[6];
            rot.w = (float)message.values[7];

            HumanBodyBones bone;
            // Names that do not parse to a bone are dropped without storing anything.
            if (HumanBodyBonesTryParse(ref boneName, out bone))
            {
                if (HumanBodyBonesPositionTable.ContainsKey(bone))
                {
                    HumanBodyBonesPositionTable[bone] = pos;
                }
                else
                {
                    HumanBodyBonesPositionTable.Add(bone, pos);
                }
                if (HumanBodyBonesRotationTable.ContainsKey(bone))
                {
                    HumanBodyBonesRotationTable[bone] = rot;
                }
                else
                {
                    HumanBodyBonesRotationTable.Add(bone, rot);
                }
            }
        }
        
    }

    /// <summary>
    /// A cached LastBone marks a name that failed to parse earlier and yields false.
    /// </summary>
    bool HumanBodyBonesTryParse(ref string boneName, out HumanBodyBones bone)
    {
        if (HumanBodyBonesTable.ContainsKey(boneName))
        {
            bone = HumanBodyBonesTable[boneName];
            if (bone == HumanBodyBones.LastBone) return false;

            return true;
        }

        // Parsing ignores case, so leftindexproximal and LeftIndexProximal both map to the same
        // bone but get separate cache entries.
        var result = EnumTryParse<HumanBodyBones>(boneName, out bone);

        // cash
        if (!result) bone = HumanBodyBones.LastBone;
        HumanBodyBonesTable.Add(boneName, bone);

        return result;
    }

    /// <summary>
    /// Wraps Enum.Parse in a try/catch so that any parse failure becomes false with the default
    /// value.
    /// </summary>
    static bool EnumTryParse<T>(string value, out T result) where T : struct
    {
        try
        {
            result = (T)System.Enum.Parse(typeof(T), value, true);
            return true;
        }
        catch
        {
            result = default;
            return false;
        }
    }

    void BoneSynchronizeByTable()
    {
        // Iterates the name cache, so a bone received under two spellings is applied twice with
        // the same stored rotation.
        foreach (var pair in HumanBodyBonesTable)
        {
            if (HumanBodyBonesPositionTable.ContainsKey(pair.Value) && HumanBodyBonesRotationTable.ContainsKey(pair.Value))
            {
                BoneSynchronize(pair.Value, HumanBodyBonesPositionTable[pair.Value], HumanBodyBonesRotationTable[pair.Value]);
            }
        }
    }

    /// <summary>
    /// Only bones present in vrmHandMapping, the thirty finger bones, are touched, and the received
    /// rotation directly replaces the rig bone's local rotation.
    /// </summary>
    void BoneSynchronize(HumanBodyBones bone, Vector3 pos, Quaternion rot)
    {
        if (bone == HumanBodyBones.LastBone) return;

        HandBoneData oVrmBone = null;

        // find mapping
        if (!vrmHandMapping.TryGetValue(bone, out oVrmBone)) return;
        if (oVrmBone == null) return;

        // vrm
        oVrmBone.bone.localRotation = rot;
    }

    void BeforeSetupAvatar()
    {
        Setup();
    }

    /// <summary>
    /// Runs before the controller's update. It applies the stored glove rotations to the rig, then,
    /// for each finger bone, combines wrist motion since Setup with the rig bone's motion since
    /// Setup and sends the result to the native layer.
    /// </summary>
    void BeforeLateUpdate()
    {
        // Avatar setup check
        if (isAvatarValid == false) return;

        if(mxController == null || mxController.mxBeUseGloves == false) return;

        if (vrmHandMapping.Count < 1) return;
        // Work continues only while the controller reports device status 21.
        if (mxController.GetCurrentDeviceStatus() != 21) return;

        BoneSynchronizeByTable();

        foreach (HumanBodyBones bone in handBones)
        {
            eDeviceID eCurrDeviceID;
            Transform oCorrespondBone;
            Quaternion oTempInit;

            // Relies on the HumanBodyBones enum ordering the left-hand finger bones contiguously
            // from LeftThumbProximal to LeftLittleDistal; every other bone is treated as right
            // hand.
            if (bone >= HumanBodyBones.LeftThumbProximal && bone <= HumanBodyBones.LeftLittleDistal)
            {
                oCorrespondBone = mxController.FindDeviceBone(eDeviceID.LWRIST).bone;
                oTempInit = leftInitRotation;
            }
            else
            {
                oCorrespondBone = mxController.FindDeviceBone(eDeviceID.RWRIST).bone;
                oTempInit = rightInitRotation;
            }
                
            eCurrDeviceID = MOXICFunction.HUMAN_BONE_TO_MOXI_DEVICE[bone];
            Transform oCurrDevice = mxController.FindDeviceBone(eCurrDeviceID).bone;

            HandBoneData oHandBoneData = vrmHandMapping[bone];

            // Wrist delta times rig-bone delta: if neither the wrist nor the finger has moved
            // since Setup, both factors cancel to identity, and identity is sent.
            Quaternion targetRotation = oCorrespondBone.rotation * Quaternion.Inverse(oTempInit) * oHandBoneData.bone.rotation * Quaternion.Inverse(oHandBoneData.defaultRot);

            if (resultHandRotation.ContainsKey(eCurrDeviceID))
            {
                resultHandRotation[eCurrDeviceID] = targetRotation;
            }
            else
            {
                resultHandRotation.Add(eCurrDeviceID, targetRotation);
            }
            
            MOXIUtilities.UnityRotationToMOXI(targetRotation, tempRotationBuffer);
            // The native call takes the components in w, x, y, z order.
            tempRotationBuffer[0] = targetRotation.w;
            tempRotationBuffer[1] = targetRotation.x;
            tempRotationBuffer[2] = targetRotation.y;
            tempRotationBuffer[3] = targetRotation.z;
            MOXICFunction.MxCApplyUnityDeviceData(mxController.GetMoxiID(), (int)eCurrDeviceID, tempRotationBuffer, null);
            
        }
        
    }

    /// <summary>
    /// Returns false and identity until BeforeLateUpdate has computed a rotation for that device.
    /// </summary>
    public bool TryGetFingerQuaternion(eDeviceID bID, out Quaternion result)
    {
        if (!resultHandRotation.ContainsKey(bID))
        { 
            result = Quaternion.identity;
            return false;
        }

        result = resultHandRotation[bID];
        return true;
    }

    public void UpdatePort(int targetPort)
    {
        if(mxController != null)
        {
            // Also writes the port to the controller, so the next Setup keeps it instead of
            // restoring the old value.
            mxController.mxGlovesPort = targetPort;
        }
        port = targetPort;
        if (server)
        {
            server.port = port;
        }
    }

    private void OnDrawGizmos()
    {
        if (!debugVRMHand) return;

        if (vrmHand == null) return;

        // Draws each finger as a chain: every third descendant starts a new chain from the hand
        // transform, and each of the others links to the transform before it, matching the
        // three-bone grouping of handBones.
        foreach (Transform parent in vrmHand)
        {
            List<Transform> lstChildren = GetAllChild(parent);
            for (int i = 0; i < lstChildren.Count; i++)
            {
                if (i % 3 == 0)
                {
                    Gizmos.color = Color.red;
                    Vector3 oTargetPos = parent.position;
                    Vector3 oStartPos = lstChildren[i].position;
                    Gizmos.DrawLine(oTargetPos, oStartPos);
                }
                else
                {
                    Gizmos.color = Color.red;
                    Vector3 oTargetPos = lstChildren[i - 1].position;
                    Vector3 oStartPos = lstChildren[i].position;
                    Gizmos.DrawLine(oTargetPos, oStartPos);
                }
            }
        }
    }
}
