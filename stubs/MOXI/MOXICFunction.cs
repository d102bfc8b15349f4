// Stand-in for the MOXI capture SDK's native calls and the device behind them: a plain device
// state per moxi id that the host feeds (status, samples, gait, contacts and the rest) and that the
// MxC* calls read and write.
using System.Collections.Generic;
using UnityEngine;

namespace MOXI
{
    public enum eDeviceID
    {
        Hmd = 1,
        Hip_Accel,
        LFoot_Accel,
        RFoot_Accel,
        LWRIST,
        RWRIST,
        LTHUMB1, LTHUMB2, LTHUMB3, LINDEX1, LINDEX2, LINDEX3, LMIDDLE1, LMIDDLE2, LMIDDLE3,
        LRING1, LRING2, LRING3, LLITTLE1, LLITTLE2, LLITTLE3,
        RTHUMB1, RTHUMB2, RTHUMB3, RINDEX1, RINDEX2, RINDEX3, RMIDDLE1, RMIDDLE2, RMIDDLE3,
        RRING1, RRING2, RRING3, RLITTLE1, RLITTLE2, RLITTLE3
    }

    public enum eGaitType
    {
        NO_TYPE = 0,
        MOXI_GAIT_TYPE_STAND,
        MOXI_GAIT_TYPE_POSSIBLE_STAND,
        MOXI_GAIT_TYPE_SWING,
    }

    public enum eDeviceStatus
    {
        DEVICE_STATUS_CONNECTED = 10,
        DEVICE_STATUS_CONFIRM_OK = 20,
    }

    public class cDeviceBone
    {
        public Transform bone;
    }

    public class cAvatarBone
    {
        public int iBone = -1;
        public Transform trBone;
    }

    /// <summary>
    /// What the device reports; the host sets it, each raw sample counting as one new frame.
    /// </summary>
    public class cDeviceState
    {
        public int iStatus;
        public int iFrameCounter;
        public float fHipZeroLevel;
        public float fFootZeroLevel;
        public float fChairHeight;
        public bool bOnFloor;
        public float fJointRadius;
        public List<int> lstContactIDs = new List<int>();
        public List<float> lstContactValues = new List<float>();
        public List<float> lstContactHeights = new List<float>();
        public Dictionary<int, float[]> rawData = new Dictionary<int, float[]>();
        public Dictionary<int, float[]> rotations = new Dictionary<int, float[]>();
        public Dictionary<int, int> gaits = new Dictionary<int, int>();
        public float[] debugData = new float[256];
        public string sTransponderVersion = "";
        public string sHubVersion = "";
        public string sMOTiVersion = "";

        public void AddRawSample(int iDeviceID, float[] values)
        {
            rawData[iDeviceID] = values;
            iFrameCounter++;
            MOXICFunction.iSampleCount++;
        }
    }

    public static class MOXICFunction
    {
        public static Dictionary<HumanBodyBones, eDeviceID> HUMAN_BONE_TO_MOXI_DEVICE = BuildBoneTable();

        // Samples of every device since the start, for the manager's acquisition rate.
        public static int iSampleCount;
        private static Dictionary<uint, cDeviceState> devices = new Dictionary<uint, cDeviceState>();

        private static Dictionary<HumanBodyBones, eDeviceID> BuildBoneTable()
        {
            Dictionary<HumanBodyBones, eDeviceID> table = new Dictionary<HumanBodyBones, eDeviceID>();
            table.Add(HumanBodyBones.Hips, eDeviceID.Hip_Accel);
            table.Add(HumanBodyBones.LeftFoot, eDeviceID.LFoot_Accel);
            table.Add(HumanBodyBones.RightFoot, eDeviceID.RFoot_Accel);
            table.Add(HumanBodyBones.Head, eDeviceID.Hmd);
            table.Add(HumanBodyBones.LeftHand, eDeviceID.LWRIST);
            table.Add(HumanBodyBones.RightHand, eDeviceID.RWRIST);
            // Both enums list the thirty finger bones in the same order.
            for (int i = 0; i < 30; i++)
            {
                table.Add(HumanBodyBones.LeftThumbProximal + i, eDeviceID.LTHUMB1 + i);
            }
            return table;
        }

        public static cDeviceState GetDeviceState(uint mxID)
        {
            cDeviceState state;
            if (!devices.TryGetValue(mxID, out state))
            {
                state = new cDeviceState();
                devices.Add(mxID, state);
            }
            return state;
        }

        public static int MxCGetDeviceStatus(uint mxID) { return GetDeviceState(mxID).iStatus; }
        public static int MxCGetFrameCounter(uint mxID) { return GetDeviceState(mxID).iFrameCounter; }
        public static float MxCGetHipAccelerationZeroLevel(uint mxID) { return GetDeviceState(mxID).fHipZeroLevel; }
        public static float MxCGetFootAccelerationZeroLevel(uint mxID) { return GetDeviceState(mxID).fFootZeroLevel; }
        public static float MxCGetChairHeight(uint mxID) { return GetDeviceState(mxID).fChairHeight; }
        public static bool MxCGetLastOnFloorStatus(uint mxID) { return GetDeviceState(mxID).bOnFloor; }
        public static float MxCGetJointRadius(uint mxID, int iBone) { return GetDeviceState(mxID).fJointRadius; }

        public static int MxCGetGait(uint mxID, int iDeviceID)
        {
            int iGait;
            GetDeviceState(mxID).gaits.TryGetValue(iDeviceID, out iGait);
            return iGait;
        }

        /// <summary>
        /// Fills up to iMax contacts and returns how many the device has.
        /// </summary>
        public static int MxCGetContactJoints(uint mxID, int[] ids, float[] values, int iMax, float[] heights)
        {
            cDeviceState state = GetDeviceState(mxID);
            int iCount = System.Math.Min(iMax, state.lstContactIDs.Count);
            for (int i = 0; i < iCount; i++)
            {
                ids[i] = state.lstContactIDs[i];
                values[i] = state.lstContactValues[i];
                heights[i] = state.lstContactHeights[i];
            }
            return iCount;
        }

        /// <summary>
        /// Copies items iStart up to iEnd of the device's debug data.
        /// </summary>
        public static void MxCGetDebugData(uint mxID, float[] data, int iStart, int iEnd)
        {
            System.Array.Copy(GetDeviceState(mxID).debugData, iStart, data, iStart, iEnd - iStart);
        }

        /// <summary>
        /// The device's rotation (w, x, y, z; identity until one is applied) and its last raw
        /// sample (zeros until one comes).
        /// </summary>
        public static void MxCGetDeviceRawData(uint mxID, int iDeviceID, float[] quat, float[] rawData, float[] position, bool bLatest)
        {
            cDeviceState state = GetDeviceState(mxID);
            float[] stored;
            if (state.rotations.TryGetValue(iDeviceID, out stored)) System.Array.Copy(stored, quat, 4);
            else System.Array.Copy(new float[] { 1, 0, 0, 0 }, quat, 4);
            if (state.rawData.TryGetValue(iDeviceID, out stored)) System.Array.Copy(stored, rawData, rawData.Length);
            else System.Array.Clear(rawData, 0, rawData.Length);
        }

        /// <summary>
        /// Stores a rotation (w, x, y, z) for the device, as computed on the engine's side.
        /// </summary>
        public static void MxCApplyUnityDeviceData(uint mxID, int iDeviceID, float[] quat, float[] position)
        {
            GetDeviceState(mxID).rotations[iDeviceID] = (float[])quat.Clone();
        }
    }

    public static class MOXIUtilities
    {
        /// <summary>
        /// Writes a rotation into the SDK's (w, x, y, z) order.
        /// </summary>
        public static void UnityRotationToMOXI(Quaternion rotation, float[] buffer)
        {
            buffer[0] = rotation.w;
            buffer[1] = rotation.x;
            buffer[2] = rotation.y;
            buffer[3] = rotation.z;
        }
    }
}
