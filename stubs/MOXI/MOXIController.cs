// Stand-in for the MOXI capture SDK's manager and controller: the manager lists the controllers
// and reports the acquisition rate; a controller drives one avatar from one device (its moxi id),
// maps the device ids to the avatar's bones and calls its listeners around the avatar setup and
// each update.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace MOXI
{
    public class MOXIManager : MonoBehaviour
    {
        private static MOXIManager _instance;
        private static readonly object oLockThread = new object();

        private List<MOXIController> lstControllers = new List<MOXIController>();
        private int iLastSampleCount;
        private float fLastAcquringTime;

        /// <summary>
        /// The scene's manager, made the first time it is asked for.
        /// </summary>
        public static MOXIManager Instance()
        {
            if (!_instance)
            {
                _instance = new GameObject("MOXIManager").AddComponent<MOXIManager>();
                _instance.iLastSampleCount = MOXICFunction.iSampleCount;
                _instance.fLastAcquringTime = Time.time;
            }
            return _instance;
        }

        public static object GetLockThreadObject()
        {
            return oLockThread;
        }

        public void AddController(MOXIController oController)
        {
            lstControllers.Add(oController);
        }

        public List<MOXIController> GetMxControllers()
        {
            return lstControllers;
        }

        public MOXIController GetMOXIController(int iChannel)
        {
            return lstControllers.Find(c => c.GetChannelID() == iChannel);
        }

        /// <summary>
        /// Device samples per second of game time since the last call.
        /// </summary>
        public int GetAcquringFPS()
        {
            float fElapsed = Time.time - fLastAcquringTime;
            int iSamples = MOXICFunction.iSampleCount - iLastSampleCount;
            fLastAcquringTime = Time.time;
            iLastSampleCount = MOXICFunction.iSampleCount;
            return fElapsed > 0 ? Mathf.RoundToInt(iSamples / fElapsed) : 0;
        }
    }

    public class MOXIController : MonoBehaviour
    {
        private static uint uLastMoxiID = 0;

        public int mxChannel = -1;
        public Animator mxTargetAvatar;
        public bool mxBeUseGloves;
        public int mxGlovesPort = 39540;
        public UnityEvent mxBeforeSetupAvatar = new UnityEvent();
        public UnityEvent mxBeforeUpdate = new UnityEvent();
        // Hips first; iBone is the device id.
        public List<cAvatarBone> mxBonesData = new List<cAvatarBone>();

        public Vector3 LeftFingerDiection;
        public Vector3 LeftThumbDiection;
        public Vector3 RightFingerDiection;
        public Vector3 RightThumbDiection;

        private uint uMoxiID;
        private Dictionary<eDeviceID, cDeviceBone> deviceBones = new Dictionary<eDeviceID, cDeviceBone>();

        void Awake()
        {
            uMoxiID = ++uLastMoxiID;
            MOXIManager.Instance().AddController(this);
        }

        void LateUpdate()
        {
            if (deviceBones.Count == 0 && mxTargetAvatar != null)
            {
                SetupAvatar();
                mxBeforeSetupAvatar.Invoke();
            }
            mxBeforeUpdate.Invoke();
        }

        private void SetupAvatar()
        {
            foreach (KeyValuePair<HumanBodyBones, eDeviceID> pair in MOXICFunction.HUMAN_BONE_TO_MOXI_DEVICE)
            {
                Transform oBone = mxTargetAvatar.GetBoneTransform(pair.Key);
                if (oBone == null) continue;
                deviceBones.Add(pair.Value, new cDeviceBone { bone = oBone });
                mxBonesData.Add(new cAvatarBone { iBone = (int)pair.Value, trBone = oBone });
            }
            LeftFingerDiection = BoneDirection(HumanBodyBones.LeftHand, HumanBodyBones.LeftMiddleProximal);
            LeftThumbDiection = BoneDirection(HumanBodyBones.LeftHand, HumanBodyBones.LeftThumbProximal);
            RightFingerDiection = BoneDirection(HumanBodyBones.RightHand, HumanBodyBones.RightMiddleProximal);
            RightThumbDiection = BoneDirection(HumanBodyBones.RightHand, HumanBodyBones.RightThumbProximal);
        }

        private Vector3 BoneDirection(HumanBodyBones from, HumanBodyBones to)
        {
            return (mxTargetAvatar.GetBoneTransform(to).position - mxTargetAvatar.GetBoneTransform(from).position).normalized;
        }

        public cDeviceBone FindDeviceBone(eDeviceID eID)
        {
            cDeviceBone oDeviceBone;
            deviceBones.TryGetValue(eID, out oDeviceBone);
            return oDeviceBone;
        }

        public uint GetMoxiID() { return uMoxiID; }
        public int GetChannelID() { return mxChannel; }
        public int GetCurrentDeviceStatus() { return MOXICFunction.MxCGetDeviceStatus(uMoxiID); }
        public string GetTransponderVersion() { return MOXICFunction.GetDeviceState(uMoxiID).sTransponderVersion; }
        public string GetHubVersion() { return MOXICFunction.GetDeviceState(uMoxiID).sHubVersion; }
        public string GetMOTiVersion() { return MOXICFunction.GetDeviceState(uMoxiID).sMOTiVersion; }
    }
}
