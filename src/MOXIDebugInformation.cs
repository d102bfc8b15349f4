/*
 * Runs an in-scene debug view for a MOXI motion controller: each LateUpdate it finds the
 * controller for the channel typed into an input field, reads contact, chair-height, floor and
 * per-device sensor values through MOXICFunction calls under MOXIManager's shared lock, and shows
 * them as text, a tinted ground, joint spheres with bone segments, and scrolling line charts.
 * UpdateDebugData stores sensor samples in a fixed 300-slot history whose slot 0 is the newest,
 * and UpdateDataCharts turns that history into chart points for each chart's chosen device and
 * quantity. Dropdown, toggle and input listeners only change state that the next LateUpdate reads.
 * Awake deactivates the object through EnableDebug(false), and InitializeData runs once from
 * OnEnable, so setup happens when the view is first switched on.
 */
using System.Collections.Generic;
using UnityEngine;
using MOXI;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class MOXIDebugInformation : MonoBehaviour
{
    /// <summary>
    /// Static handle set in Awake; the last instance to wake overwrites it.
    /// </summary>
    public static MOXIDebugInformation instance;
    /// <summary>
    /// Member order fixes the data-chart dropdown. Options are built for indexes 0 to NUMBER_TYPE-1
    /// (GRAVITY, ACCEL, ACCEL_LEN, SLIDE) and NONE is appended last, so NUMBER_TYPE doubles as the
    /// count and must stay after the real types.
    /// </summary>
    public enum eDebugChartData
    {
        NONE = -1,
        GRAVITY = 0,
        ACCEL = 1,
        ACCEL_LEN,
        SLIDE,
        NUMBER_TYPE
    }

    public enum eDebugGaitType
    {
        NONE = -1,
        NO_TYPE = 0,
        MOXI_GAIT_TYPE_STAND,           // !< No Gait Status - Standing
        MOXI_GAIT_TYPE_POSSIBLE_STAND,  // !< Possible Gait Status - Standing
        MOXI_GAIT_TYPE_SWING,           // !< No Gait Status - Swinging
    }

    /// <summary>
    /// Only CONTACT_INFO becomes a dropdown entry. A "Disable" entry follows it at index
    /// NUMBER_TYPE, which OnTextInfoDropdownChanged treats as out of range and uses to hide the
    /// contact text.
    /// </summary>
    public enum eDebugTextInfo
    {
        NONE = -1,
        CONTACT_INFO = 0,
        NUMBER_TYPE,
    }

    /// <summary>
    /// Pair of renderers drawn for one skeleton entry: a joint scaled to the joint radius and a
    /// bone segment stretched toward the parent transform.
    /// </summary>
    public class CDebugBone
    {
        public float radius;
        public Renderer boneJointRenderer;
        public Renderer boneRenderer;
    }

    /// <summary>
    /// Per-device sample for one frame. InitializeData allocates the arrays once and
    /// UpdateDebugData overwrites them in place, so their lengths must cover what the native calls
    /// write. The charts read rawData 0-2 as ACCEL, rawData 3-5 as GRAVITY and otherData 101-103 as
    /// SLIDE.
    /// </summary>
    public class CDebugData
    {
        public float[] rawData;
        public float[] quat;
        public float[] gravityCenterPos;
        public float[] gravityCenterVel;
        public float accelLen;
        public Color gaitTypeColor;
        public float[] otherData;
    }

    /// <summary>
    /// One history slot, holding a sample for each device key created in InitializeData.
    /// </summary>
    public class CDebugFrameData
    {
        public Dictionary<eDeviceID, CDebugData> debugDevice;
        public int iFrame;
    }

    /// <summary>
    /// UI references for one chart, serialized so they can be assigned in the inspector. The
    /// dropdown handlers write currentDeviceID and currentChartType, and UpdateDataCharts reads
    /// them.
    /// </summary>
    [System.Serializable]
    public class CDebugChart
    {
        public TMP_Dropdown deviceOptions;
        public TMP_Dropdown dataOptions;
        public GameObject dataChart;
        public UGUILine dataChartX;
        public UGUILine dataChartY;
        public UGUILine dataChartZ;
        public TMP_InputField dataScaleInput;
        public MOXI.eDeviceID currentDeviceID;
        public eDebugChartData currentChartType;
    }

    /// <summary>
    /// Records what a chart was last drawn with. UpdateDataCharts redraws only when new data
    /// arrived or the current device, type or scale differs from these values.
    /// </summary>
    public class CDebugLastSetting
    {
        public eDeviceID eLastDebugDevice;
        public eDebugChartData eLastDebugChart;
        public float fLastDataScale;
    }


    /// <summary>
    /// Output buffers for MxCGetContactJoints, which is asked for at most 4 contacts. Their length
    /// must stay in step with that 4, the four contactsText rows and the four entries of
    /// currentContactA.
    /// </summary>
    private int[] idArray = new int[4];
    private float[] heightArray = new float[4];
    private float[] valueArray = new float[4];
    private Color oriGroundColor;
    private MOXIController _mxCtrl;
    /// <summary>
    /// Half-transparent red used to tint the ground while the last on-floor status is true.
    /// </summary>
    private Color redColorAlpha = new Color(1f, 0f, 0f, 0.5f);
    private GUIStyle labelStyle = new GUIStyle();
    List<CDebugBone> boneObjects = new List<CDebugBone>();
    /// <summary>
    /// Joint ids in contact this frame, padded with -1. updateBoneRenderer colors a joint yellow
    /// when its id is found here.
    /// </summary>
    List<int> currentContactA = new List<int>();
    /// <summary>
    /// Channel whose controller is shown. Values below -2 detach the view, and -1 is the default
    /// written into the input field. A negative channel also makes LateUpdate use the frame-counter
    /// check and the confirm-status threshold.
    /// </summary>
    private int debugChannelID = -1;

    public TMP_Text[] contactsText;
    public TMP_Text chairText;
    public Renderer groundRenderer;
    public Object boneJointPrefab;
    public Object bonePrefab;
    public Transform bonesRoot;
    public Camera mainCamera;
    public Camera debugCamera;
    public GameObject debugCanvas;
    public TMP_Dropdown textInfoDropdown;
    public GameObject textContactRoot;
    
    public bool beShowChart;
    public Toggle dataChartToggle;
    public GameObject dataChartRoot;
    public List<MOXIDebugDataChart> dataChartGPs;
    public List<CDebugLastSetting> dataChartLastSettings;
    public TMP_InputField debugChannelInput;

    /// <summary>
    /// Length of the sample history; also caps how many points a chart may draw.
    /// </summary>
    private int maxDebugFrame = 300;
    private CDebugFrameData[] debugFrameA;
    /// <summary>
    /// Zero levels read each frame under the lock. UpdateDataCharts divides ACCEL_LEN samples by
    /// them and falls back to 1 when a level is below 0.0001.
    /// </summary>
    private float avatarHipAccZeroLevel;
    private float avatarFootAccZeroLevel;

    private List<eDeviceID> dataChartDevices;
    private Dictionary<int, int> dataChartSelectedDevice;
    private Dictionary<int, int> dataChartSelectedDataType;

    /// <summary>
    /// Frame counter seen on the previous LateUpdate for negative channels. An unchanged value
    /// means there is no new sample, so the history is not shifted and the charts are not rebuilt
    /// for new data.
    /// </summary>
    int lastDebugFrameCounter = -1;
    /// <summary>
    /// Makes InitializeData run once, so listeners are added only once even though OnEnable can run
    /// many times.
    /// </summary>
    private bool bInitialized = false;
    private bool bRecordNetworkRaw = false;

    public void EnableRecordNetworkData(bool bEnable)
    {
        bRecordNetworkRaw = bEnable;
    }

    public bool IsRecordNetworkData()
    {
        return bRecordNetworkRaw;
    }

    /// <summary>
    /// Deactivating the object here means OnEnable, and with it InitializeData and Start, wait
    /// until EnableDebug(true) reactivates it.
    /// </summary>
    void Awake()
    {
        instance = this;
        EnableDebug(false);
    }


    /// <summary>
    /// Builds the sample history, channel input and all dropdowns. Every history slot gets its own
    /// CDebugData for each device key, so lookups of those keys never miss and samples are
    /// rewritten without allocation. Each chart starts hidden, with the last entry of both
    /// dropdowns selected. Listeners are attached after the values are set, so the initial
    /// assignments do not reach the handlers.
    /// </summary>
    void InitializeData()
    {
        if (bInitialized)
        {
            return;
        }

        bInitialized = true;

        debugFrameA = new CDebugFrameData[maxDebugFrame];
        for (int i = 0; i < maxDebugFrame; i++)
        {
            CDebugFrameData frameData = new CDebugFrameData();
            frameData.debugDevice = new Dictionary<eDeviceID, CDebugData>();
            frameData.iFrame = -1;
            // Keys run from 1 through the integer value of RFoot_Accel. A device id outside that
            // range has no entry, which UpdateDataCharts checks with ContainsKey before drawing.
            for (int j = 1; j <= (int)MOXI.eDeviceID.RFoot_Accel; j++)
            {
                CDebugData dd = new MOXIDebugInformation.CDebugData();
                dd.rawData = new float[9];
                dd.quat = new float[4];
                dd.gravityCenterPos = new float[3];
                dd.gravityCenterVel = new float[3];
                dd.otherData = new float[256];
                frameData.debugDevice.Add((MOXI.eDeviceID)j, dd);
            }

            debugFrameA[i] = frameData;
        }

        // The field starts at -1 to match debugChannelID. The channel changes only when editing
        // ends with a parseable integer.
        debugChannelInput.text = "-1";
        debugChannelInput.onEndEdit.AddListener(OnChannelInputEndEdit);

        // information about contact and others
        List<TMP_Dropdown.OptionData> optionName = new List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < (int)eDebugTextInfo.NUMBER_TYPE; i++)
        {
            eDebugTextInfo eTextInfo = (eDebugTextInfo)i;
            optionName.Add(new TMP_Dropdown.OptionData(eTextInfo.ToString()));
        }
        // Sits at index 1, after the single CONTACT_INFO entry; selecting it hides the contact
        // text.
        optionName.Add(new TMP_Dropdown.OptionData("Disable"));
        textInfoDropdown.options = optionName;
        textInfoDropdown.value = 0;
        textInfoDropdown.RefreshShownValue();
        textInfoDropdown.onValueChanged.AddListener(OnTextInfoDropdownChanged);

        // data chart
        dataChartDevices = new List<MOXI.eDeviceID>();
        // Hmd is added last, and OnChartDeviceDpChanged hides the chart for the last index, so
        // only the first three entries of this list can be plotted.
        dataChartDevices.Add(MOXI.eDeviceID.Hip_Accel);
        dataChartDevices.Add(MOXI.eDeviceID.LFoot_Accel);
        dataChartDevices.Add(MOXI.eDeviceID.RFoot_Accel);
        dataChartDevices.Add(MOXI.eDeviceID.Hmd);

        List<TMP_Dropdown.OptionData> deviceOptionName = new List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < dataChartDevices.Count; i++)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
            option.text = dataChartDevices[i].ToString();
            deviceOptionName.Add(option);
        }

        List<TMP_Dropdown.OptionData> dataOptionName = new List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < (int)eDebugChartData.NUMBER_TYPE; i++)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
            option.text = ((eDebugChartData)i).ToString();
            dataOptionName.Add(option);
        }
        // NONE is appended after the real types so it takes the last index, which is the default
        // selection.
        TMP_Dropdown.OptionData lastOption = new TMP_Dropdown.OptionData();
        lastOption.text = eDebugChartData.NONE.ToString();
        dataOptionName.Add(lastOption);

        dataChartLastSettings = new List<MOXIDebugInformation.CDebugLastSetting>();
        if (dataChartGPs != null)
        {
            dataChartSelectedDevice = new Dictionary<int, int>();
            dataChartSelectedDataType = new Dictionary<int, int>();
            int defaultIndexDevice = 0;
            int defaultIndexChartData = 0;
            for (int iChart = 0; iChart < dataChartGPs.Count; iChart++)
            {
                // chartGp is declared inside the loop, so each lambda below captures its own chart
                // rather than the last one.
                CDebugChart chartGp = dataChartGPs[iChart].uiObjects;
                chartGp.currentDeviceID = eDeviceID.Hmd;
                chartGp.dataOptions.options = dataOptionName;
                chartGp.deviceOptions.options = deviceOptionName;
                // Count - 1 selects the last entries: Hmd (index 3 of 4) and NONE (index 4 of 5).
                defaultIndexDevice = chartGp.deviceOptions.options.Count - 1;
                defaultIndexChartData = chartGp.dataOptions.options.Count - 1;
                chartGp.dataOptions.value = defaultIndexChartData;
                chartGp.deviceOptions.value = defaultIndexDevice;
                chartGp.dataOptions.onValueChanged.AddListener((v) => { OnChartDataDpChanged(chartGp, v); });
                chartGp.deviceOptions.onValueChanged.AddListener((v) => { OnChartDeviceDpChanged(chartGp, v); });
                dataChartSelectedDevice.Add(iChart, defaultIndexDevice);
                dataChartSelectedDataType.Add(iChart, defaultIndexChartData);
                chartGp.dataChartX.pointWidth = 3f;
                chartGp.dataChartY.pointWidth = 3f;
                chartGp.dataChartZ.pointWidth = 3f;
                chartGp.dataChart.SetActive(false);

                CDebugLastSetting lastSetting = new CDebugLastSetting();
                lastSetting.eLastDebugChart = eDebugChartData.NONE;
                lastSetting.eLastDebugDevice = eDeviceID.Hmd;
                // Initial last-drawn values. NONE differs from every drawable type, so the first
                // draw of any type also sets the line color and which axes are enabled.
                lastSetting.fLastDataScale = 10f;
                dataChartLastSettings.Add(lastSetting);
            }
        }

        // data chart control
        dataChartToggle.isOn = beShowChart;
        ShowDataChart(beShowChart);
        // isOn is synced before this listener is added, so the initial assignment does not run
        // onShowChartToggleChanged.
        dataChartToggle.onValueChanged.AddListener(onShowChartToggleChanged);
    }


    /// <summary>
    /// For each chart whose chart object is active, first refreshes the hover labels for the
    /// hovered history slot. It then rebuilds the line points when new data arrived or when the
    /// device, type or scale changed since the last draw. Point i comes from history slot i at x =
    /// -xDelta * i, so the newest sample sits at x 0 and older ones extend left. ACCEL and GRAVITY
    /// plot rawData 0-2 and 3-5 on the X, Y and Z lines, SLIDE plots otherData 101-103, and
    /// ACCEL_LEN plots only the Z line, colored per point by gait.
    /// </summary>
    void UpdateDataCharts(bool bDataUpdated)
    {
        int iT = 0;
        int i = 0;

        int iChartDataTotal = dataChartGPs.Count;

        // Guards the division. A hip level of 0.5 gives invHip 2, while any level below 0.0001,
        // including zero and negatives, is replaced by 1 and leaves samples unscaled.
        float invHipValue = avatarHipAccZeroLevel;
        if (avatarHipAccZeroLevel < 0.0001f)
        {
            invHipValue = 1.0f;
        }
        float invHip = 1.0f / invHipValue;

        float invFootValue = avatarFootAccZeroLevel;
        if (avatarFootAccZeroLevel < 0.0001f)
        {
            invFootValue = 1.0f;
        }
        float invFoot = 1.0f / invFootValue;

        float invValue = 1f;

        CDebugData dataDevice;
        CDebugLastSetting lastSetting;
        for (iT = 0; iT < iChartDataTotal; iT++)
        {
            lastSetting = dataChartLastSettings[iT];
            CDebugChart chartGp = dataChartGPs[iT].uiObjects;
            if (!chartGp.dataChart.activeSelf)
            {
                continue;
            }

            UGUILine chartX = chartGp.dataChartX;
            UGUILine chartY = chartGp.dataChartY;
            UGUILine chartZ = chartGp.dataChartZ;

            eDeviceID eCurrDeviceID = chartGp.currentDeviceID;
            eDebugChartData eChartType = chartGp.currentChartType;
            float dataScale = dataChartGPs[iT].dataScale;

            // hoverFrame is used directly as a history index, so a non-negative value must be
            // below maxDebugFrame. A negative value hides the hover text.
            int curFrameIndex = dataChartGPs[iT].hoverFrame;
            if (curFrameIndex < 0)
            {
                dataChartGPs[iT].ShowHoverInfo(false, false, false, false);
            }
            else
            if(eChartType == eDebugChartData.ACCEL)
            {
                dataChartGPs[iT].ShowHoverInfo(true, true, true, true);

                dataDevice = debugFrameA[curFrameIndex].debugDevice[eCurrDeviceID];
                dataChartGPs[iT].UpdateHoverTextX("X:", dataDevice.rawData[0]);
                dataChartGPs[iT].UpdateHoverTextY("Y:", dataDevice.rawData[1]);
                dataChartGPs[iT].UpdateHoverTextZ("Z:", dataDevice.rawData[2]);
            }
            else
            if (eChartType == eDebugChartData.GRAVITY)
            {
                dataChartGPs[iT].ShowHoverInfo(true, true, true, true);

                dataDevice = debugFrameA[curFrameIndex].debugDevice[eCurrDeviceID];
                dataChartGPs[iT].UpdateHoverTextX("X:", dataDevice.rawData[3]);
                dataChartGPs[iT].UpdateHoverTextY("Y:", dataDevice.rawData[4]);
                dataChartGPs[iT].UpdateHoverTextZ("Z:", dataDevice.rawData[5]);
            }
            else if (eChartType == eDebugChartData.ACCEL_LEN)
            {
                // ACCEL_LEN is a single value, so only the X hover text is shown and filled.
                dataChartGPs[iT].ShowHoverInfo(true, true, false, false);

                dataDevice = debugFrameA[curFrameIndex].debugDevice[eCurrDeviceID];
                dataChartGPs[iT].UpdateHoverTextX("", dataDevice.accelLen);
            }
            else
            if(eChartType == eDebugChartData.SLIDE)
            {
                dataChartGPs[iT].ShowHoverInfo(true, true, true, true);

                dataDevice = debugFrameA[curFrameIndex].debugDevice[eCurrDeviceID];
                dataChartGPs[iT].UpdateHoverTextX("X:", dataDevice.otherData[101]);
                dataChartGPs[iT].UpdateHoverTextY("Y:", dataDevice.otherData[102]);
                dataChartGPs[iT].UpdateHoverTextZ("Z:", dataDevice.otherData[103]);
            }



            // Every slot holds the same device keys, so checking slot 0 decides whether the
            // selected device has any samples at all.
            if (debugFrameA[0].debugDevice.ContainsKey(eCurrDeviceID))
            {
                // Any device other than the hip is normalized by the foot level. invValue is used
                // only by ACCEL_LEN.
                if (eCurrDeviceID == eDeviceID.Hip_Accel)
                {
                    invValue = invHip;
                }
                else
                {
                    invValue = invFoot;
                }

                // When nothing changed, the lines keep their previous vertices and no points are
                // rebuilt.
                if (bDataUpdated || (lastSetting.eLastDebugDevice != eCurrDeviceID) || (lastSetting.eLastDebugChart != eChartType) || (lastSetting.fLastDataScale != dataScale))
                {
                    // The point count is the smaller of the chart's capacity and the history
                    // length; for example, maxLinePoint 500 gives 300. The points and pointColors
                    // arrays must hold at least that many entries.
                    int maxPoint = dataChartGPs[iT].maxLinePoint < maxDebugFrame ? dataChartGPs[iT].maxLinePoint : maxDebugFrame;
                    float xDelta = dataChartGPs[iT].xDelta;

                    // Line color and axis visibility are reset only on a type change. Per-point Z
                    // colors are rewritten on every draw because ACCEL_LEN replaces them with gait
                    // colors.
                    if (eChartType == eDebugChartData.ACCEL)
                    {
                        if (lastSetting.eLastDebugChart != eChartType)
                        {
                            chartZ.color = Color.blue;
                            chartX.enabled = true;
                            chartY.enabled = true;
                            chartZ.enabled = true;
                        }
                        for (i = 0; i < maxPoint; i++)
                        {
                            dataDevice = debugFrameA[i].debugDevice[eCurrDeviceID];
                            float thex = -xDelta * i;
                            chartX.points[i].x = thex;
                            chartX.points[i].y = dataDevice.rawData[0] * dataScale;
                            chartY.points[i].x = thex;
                            chartY.points[i].y = dataDevice.rawData[1] * dataScale;

                            chartZ.pointColors[i] = Color.white;
                            chartZ.points[i].x = thex;
                            chartZ.points[i].y = dataDevice.rawData[2] * dataScale;
                        }
                        chartX.SetVerticesDirty();
                        chartY.SetVerticesDirty();
                        chartZ.SetVerticesDirty();
                    }
                    else if (eChartType == eDebugChartData.GRAVITY)
                    {
                        if (lastSetting.eLastDebugChart != eChartType)
                        {
                            chartZ.color = Color.blue;
                            chartX.enabled = true;
                            chartY.enabled = true;
                            chartZ.enabled = true;
                        }
                        for (i = 0; i < maxPoint; i++)
                        {
                            dataDevice = debugFrameA[i].debugDevice[eCurrDeviceID];
                            float thex = -xDelta * i;
                            chartX.points[i].x = thex;
                            chartX.points[i].y = dataDevice.rawData[3] * dataScale;
                            chartY.points[i].x = thex;
                            chartY.points[i].y = dataDevice.rawData[4] * dataScale;

                            chartZ.pointColors[i] = Color.white;
                            chartZ.points[i].x = thex;
                            chartZ.points[i].y = dataDevice.rawData[5] * dataScale;
                        }
                        chartX.SetVerticesDirty();
                        chartY.SetVerticesDirty();
                        chartZ.SetVerticesDirty();
                    }
                    else
                    if (eChartType == eDebugChartData.ACCEL_LEN)
                    {
                        if (lastSetting.eLastDebugChart != eChartType)
                        {
                            chartZ.color = Color.blue;
                            chartX.enabled = false;
                            chartY.enabled = false;
                            chartZ.enabled = true;
                        }
                        for (i = 0; i < maxPoint; i++)
                        {
                            dataDevice = debugFrameA[i].debugDevice[eCurrDeviceID];
                            float thex = -xDelta * i;
                            // Worked case: accelLen 9.8 with a foot zero level of 9.8 (invValue
                            // 1/9.8) and scale 10 gives y = 10. The point color is red for swing
                            // and yellow for possible stand. Other gait values and the hip are
                            // white.
                            chartZ.pointColors[i] = dataDevice.gaitTypeColor;
                            chartZ.points[i].x = thex;
                            chartZ.points[i].y = dataDevice.accelLen * invValue * dataScale;
                        }
                        chartZ.SetVerticesDirty();
                    }
                    else
                    if (eChartType == eDebugChartData.SLIDE)
                    {
                        if (lastSetting.eLastDebugChart != eChartType)
                        {
                            chartZ.color = Color.blue;
                            chartX.enabled = true;
                            chartY.enabled = true;
                            chartZ.enabled = true;
                        }
                        for (i = 0; i < maxPoint; i++)
                        {
                            dataDevice = debugFrameA[i].debugDevice[eCurrDeviceID];
                            float thex = -xDelta * i;
                            chartX.points[i].x = thex;
                            chartX.points[i].y = dataDevice.otherData[101] * dataScale;
                            chartY.points[i].x = thex;
                            chartY.points[i].y = dataDevice.otherData[102] * dataScale;

                            chartZ.pointColors[i] = Color.white;
                            chartZ.points[i].x = thex;
                            chartZ.points[i].y = dataDevice.otherData[103] * dataScale;
                        }
                        chartX.SetVerticesDirty();
                        chartY.SetVerticesDirty();
                        chartZ.SetVerticesDirty();
                    }

                    // These are stored even for NONE, where no branch draws, so switching back to
                    // a drawable type counts as a change.
                    lastSetting.eLastDebugChart = eChartType;
                    lastSetting.eLastDebugDevice = eCurrDeviceID;
                    lastSetting.fLastDataScale = dataScale;
                }
            }

        }
    }

    /// <summary>
    /// Shows or hides the canvas, the debug camera and this object together. Reactivating the
    /// object brings back OnEnable and LateUpdate.
    /// </summary>
    public void EnableDebug(bool bEnable)
    {
        debugCanvas.SetActive(bEnable);
        debugCamera.gameObject.SetActive(bEnable);
        this.gameObject.SetActive(bEnable);
    }

    void OnEnable()
    {
        if (!bInitialized)
        {
            InitializeData();
        }   
    }

    /// <summary>
    /// Finds _mxCtrl for debugChannelID. Channels below -2 detach the view, and a cached controller
    /// on the same channel is kept. Otherwise the lookup happens inside MOXIManager's shared lock,
    /// so it cannot interleave with other code that holds that lock. LateUpdate treats a null
    /// result as no controller.
    /// </summary>
    public void UpdateDebugController()
    {
        if (debugChannelID < -2)
        {
            _mxCtrl = null;
            return;
        }

        if (_mxCtrl != null && _mxCtrl.GetChannelID() == debugChannelID)
        {
            return;
        }

        // lock for concurrency

        lock (MOXIManager.GetLockThreadObject())
        {
            _mxCtrl = MOXIManager.Instance().GetMOXIController(debugChannelID);
        }
    }

    /// <summary>
    /// Pre-builds 300 hidden joint and bone pairs under bonesRoot so that updateBoneRenderer
    /// normally reuses them. It also caches the ground's starting color, which is restored when the
    /// on-floor tint clears.
    /// </summary>
    void Start()
    {
        oriGroundColor = groundRenderer.material.color;
        labelStyle.normal.textColor = Color.white;

        debugCamera.gameObject.SetActive(true);

        // initialize boneObjects
        for (int i = 0; i < 300; ++i)
        {
            CDebugBone dbgBone = new CDebugBone();
            GameObject jointGameObj = Object.Instantiate(boneJointPrefab) as GameObject;
            dbgBone.boneJointRenderer = jointGameObj.GetComponent<Renderer>();
            GameObject boneGameObj = Object.Instantiate(bonePrefab) as GameObject;
            dbgBone.boneRenderer = boneGameObj.GetComponent<Renderer>();
            dbgBone.radius = 0.0f;
            boneObjects.Add(dbgBone);
            jointGameObj.transform.SetParent(bonesRoot);
            boneGameObj.transform.SetParent(bonesRoot);
            jointGameObj.SetActive(false);
            boneGameObj.SetActive(false);
        }
    }

    /// <summary>
    /// Skips SetActive when the state already matches.
    /// </summary>
    public void ShowContactInfo(bool bShow)
    {
        if (textContactRoot.activeSelf == bShow)
        {
            return;
        }
        textContactRoot.SetActive(bShow);
    }

    /// <summary>
    /// The flag is stored before the early return, so beShowChart reflects the last request even
    /// when nothing changes.
    /// </summary>
    void ShowDataChart(bool bShow)
    {
        beShowChart = bShow;
        if (dataChartRoot.activeSelf == bShow)
        {
            return;
        }
        dataChartRoot.SetActive(bShow);
    }

    /// <summary>
    /// Applies the toggle's current state, and does nothing when no toggle is assigned.
    /// </summary>
    void CheckShowDataChart()
    {
        if (dataChartToggle == null)
        {
            return;
        }

        bool bShow = dataChartToggle.isOn;

        ShowDataChart(bShow);
    }

    public void onShowChartToggleChanged(bool bOn)
    {
        ShowDataChart(bOn);
    }

    void UpdateChartInGroup()
    {

    }

    /// <summary>
    /// Hiding the chart object also stops UpdateDataCharts from drawing it, because that loop skips
    /// inactive charts.
    /// </summary>
    public void ShowChartInGroup(CDebugChart gp, bool bShow)
    {
        if (gp == null || gp.dataChart == null)
        {
            return;
        }

        if (gp.dataChart.gameObject.activeSelf != bShow)
        {
            gp.dataChart.gameObject.SetActive(bShow);
        }
    }

    /// <summary>
    /// Maps the selected option text back to the enum by name, so option labels must match the enum
    /// names built in InitializeData. System.Enum.Parse throws on a label that is not a member
    /// name.
    /// </summary>
    public void OnChartDataDpChanged(CDebugChart chartGp, int iValue)
    {
        if (chartGp == null || iValue < 0)
        {
            return;
        }
        
        List<TMP_Dropdown.OptionData> options = chartGp.dataOptions.options;
        int optionCount = options.Count;

        if (iValue < 0 || iValue >= optionCount)
        {
            return;
        }

        string selectedType = options[iValue].text;
        if (selectedType.Equals(eDebugChartData.NONE.ToString()))
        {
            chartGp.currentChartType = eDebugChartData.NONE;
            return;
        }
        eDebugChartData eData = (eDebugChartData)System.Enum.Parse(typeof(eDebugChartData), selectedType);
        chartGp.currentChartType = eData;
    }


    /// <summary>
    /// The last option counts as out of range. With four options, index 3 (Hmd) meets iValue &gt;=
    /// 3 and hides the chart. Any other label is parsed as an eDeviceID name, becomes the chart's
    /// device, and the chart is shown.
    /// </summary>
    public void OnChartDeviceDpChanged(CDebugChart chartGp, int iValue)
    {
        if (chartGp == null || iValue < 0)
        {
            return;
        }

        List<TMP_Dropdown.OptionData> options = chartGp.deviceOptions.options;
        int optionCount = options.Count;

        if (iValue < 0 || iValue >= optionCount - 1)
        {
            ShowChartInGroup(chartGp, false);
            return;
        }

        string selectedType = options[iValue].text;
        if (selectedType.Equals(eDebugChartData.NONE.ToString()))
        {
            ShowChartInGroup(chartGp, false);
            return;
        }
        eDeviceID eData = (eDeviceID)System.Enum.Parse(typeof(eDeviceID), selectedType);
        chartGp.currentDeviceID = eData;
        ShowChartInGroup(chartGp, true);
    }

    /// <summary>
    /// Non-numeric text leaves the previous channel in place. A new channel takes effect on the
    /// next LateUpdate through UpdateDebugController.
    /// </summary>
    public void OnChannelInputEndEdit(string str)
    {
        int iChannel = -1;
        if (int.TryParse(str, out iChannel))
        {
            debugChannelID = iChannel;
        }
    }

    /// <summary>
    /// With NUMBER_TYPE equal to 1, index 0 shows the contact text and index 1 (Disable) hides it.
    /// </summary>
    public void OnTextInfoDropdownChanged(int iValue)
    {
        int optionCount = (int)eDebugTextInfo.NUMBER_TYPE;
        if (iValue < 0 || iValue >= optionCount)
        {
            ShowContactInfo(false);
            return;
        }

        ShowContactInfo(true);
    }

    /// <summary>
    /// Recycles the oldest slot. It takes index 299, fills its hip, left-foot and right-foot
    /// entries from the native calls, shifts slots 0-298 up by one, and puts the refilled slot at
    /// 0. Nothing is allocated per frame, and slot 0 holds the newest sample. LateUpdate calls it
    /// inside the manager lock.
    /// </summary>
    public void UpdateDebugData(uint mxID)
    {
        int iLastIndex = maxDebugFrame - 1;

        CDebugFrameData frameData = debugFrameA[iLastIndex];
        // The shift below moves slot 298 into this emptied index. Array.Copy within one array
        // handles the overlapping ranges as if through a temporary buffer.
        debugFrameA[iLastIndex] = null;

        int iDeviceID = (int)eDeviceID.Hip_Accel;
        CDebugData dataDevice = frameData.debugDevice[eDeviceID.Hip_Accel];
        MOXI.MOXICFunction.MxCGetDeviceRawData(mxID, iDeviceID, dataDevice.quat, dataDevice.rawData, null, true);
        // Magnitude of the acceleration in rawData 0-2; for example, (3, 4, 0) gives 5. The
        // ACCEL_LEN chart plots this value.
        dataDevice.accelLen = Mathf.Sqrt(dataDevice.rawData[0] * dataDevice.rawData[0] + dataDevice.rawData[1] * dataDevice.rawData[1] + dataDevice.rawData[2] * dataDevice.rawData[2]);
        dataDevice.gaitTypeColor = Color.white;

        iDeviceID = (int)eDeviceID.LFoot_Accel;
        dataDevice = frameData.debugDevice[eDeviceID.LFoot_Accel];
        MOXI.MOXICFunction.MxCGetDeviceRawData(mxID, iDeviceID, dataDevice.quat, dataDevice.rawData, null, true);
        dataDevice.accelLen = Mathf.Sqrt(dataDevice.rawData[0] * dataDevice.rawData[0] + dataDevice.rawData[1] * dataDevice.rawData[1] + dataDevice.rawData[2] * dataDevice.rawData[2]);
        // The gait value becomes this device's per-point color on the ACCEL_LEN chart.
        int iGaitType = MOXI.MOXICFunction.MxCGetGait(mxID, iDeviceID);
        if (iGaitType == (int)MOXI.eGaitType.MOXI_GAIT_TYPE_SWING)
        {
            dataDevice.gaitTypeColor = Color.red;
        }
        else if (iGaitType == (int)MOXI.eGaitType.MOXI_GAIT_TYPE_POSSIBLE_STAND)
        {
            dataDevice.gaitTypeColor = Color.yellow;
        }
        else
        {
            dataDevice.gaitTypeColor = Color.white;
        }

        iDeviceID = (int)eDeviceID.RFoot_Accel;
        dataDevice = frameData.debugDevice[eDeviceID.RFoot_Accel];
        MOXI.MOXICFunction.MxCGetDeviceRawData(mxID, iDeviceID, dataDevice.quat, dataDevice.rawData, null, true);
        dataDevice.accelLen = Mathf.Sqrt(dataDevice.rawData[0] * dataDevice.rawData[0] + dataDevice.rawData[1] * dataDevice.rawData[1] + dataDevice.rawData[2] * dataDevice.rawData[2]);
        iGaitType = MOXI.MOXICFunction.MxCGetGait(mxID, iDeviceID);
        if (iGaitType == (int)MOXI.eGaitType.MOXI_GAIT_TYPE_SWING)
        {
            dataDevice.gaitTypeColor = Color.red;
        }
        else if (iGaitType == (int)MOXI.eGaitType.MOXI_GAIT_TYPE_POSSIBLE_STAND)
        {
            dataDevice.gaitTypeColor = Color.yellow;
        }
        else
        {
            dataDevice.gaitTypeColor = Color.white;
        }

        // Only the right-foot entry's otherData is passed here, together with 101 and 104. The
        // SLIDE chart reads indices 101-103 of whichever device is selected.
        MOXI.MOXICFunction.MxCGetDebugData(mxID, dataDevice.otherData, 101, 104);

        System.Array.Copy(debugFrameA, 0, debugFrameA, 1, maxDebugFrame - 1);
        debugFrameA[0] = frameData;
    }

    /// <summary>
    /// Runs once per frame. With no controller it hides the skeleton and contact text and returns.
    /// Otherwise it mirrors the main camera, checks the device status, reads all native values
    /// under one lock, then updates the charts, contact text, ground tint and bones. Because this
    /// is LateUpdate, bone transforms read here already include changes made during this frame's
    /// Update calls.
    /// </summary>
    void LateUpdate()
    {
        UpdateDebugController();

        // if no MOXI controller (not initialized)
        if (_mxCtrl == null)
        {
            // hide bone prefab
            if (bonesRoot.gameObject.activeSelf)
            {
                bonesRoot.gameObject.SetActive(false);
            }

            // hide contact info
            ShowContactInfo(false);
            
            return;
        }

        // update camera for bone prefab
        if (!bonesRoot.gameObject.activeSelf)
        {
            bonesRoot.gameObject.SetActive(true);
        }
        {
            // The debug camera copies the main camera's pose every frame, so the skeleton overlay
            // matches the main view.
            debugCamera.transform.position = mainCamera.transform.position;
            debugCamera.transform.rotation = mainCamera.transform.rotation;
        }

        uint mxid = _mxCtrl.GetMoxiID();

        int iStatus = MOXI.MOXICFunction.MxCGetDeviceStatus(mxid);
        // Negative channels need at least DEVICE_STATUS_CONFIRM_OK and other channels need at
        // least DEVICE_STATUS_CONNECTED. Both checks rely on the status values being ordered.
        // Below the threshold the bones are still positioned, but no data is read.
        if (_mxCtrl.GetChannelID() < 0)
        {
            if (iStatus < (int)MOXI.eDeviceStatus.DEVICE_STATUS_CONFIRM_OK)
            {
                updateBoneRenderer(-1);
                return;
            }
        }
        else
        {
            if (iStatus < (int)MOXI.eDeviceStatus.DEVICE_STATUS_CONNECTED)
            {
                updateBoneRenderer(-1);
                return;
            }
        }

        float chairHeight = 0.0f;
        bool bLastOnFloorStatus = true;
        int iContacts = 0;
        bool bDataUpdated = true;

        // lock to get mxc data;
        lock (MOXIManager.GetLockThreadObject())
        {
            avatarHipAccZeroLevel = MOXI.MOXICFunction.MxCGetHipAccelerationZeroLevel(mxid);
            avatarFootAccZeroLevel = MOXI.MOXICFunction.MxCGetFootAccelerationZeroLevel(mxid);
            chairHeight = MOXI.MOXICFunction.MxCGetChairHeight(mxid);
            bLastOnFloorStatus = MOXI.MOXICFunction.MxCGetLastOnFloorStatus(mxid);
            iContacts = MOXI.MOXICFunction.MxCGetContactJoints(mxid, idArray, valueArray, 4, heightArray);

            // Only negative channels compare frame counters. For other channels every LateUpdate
            // counts as new data, so a sample is pushed each frame.
            if (_mxCtrl.GetChannelID() < 0)
            {
                int iFrame = MOXI.MOXICFunction.MxCGetFrameCounter(mxid);
                if (lastDebugFrameCounter == iFrame)
                {
                    bDataUpdated = false;
                }
                lastDebugFrameCounter = iFrame;
            }

            if (bDataUpdated)
            {
                UpdateDebugData(mxid);
            }
        }

        UpdateDataCharts(bDataUpdated);

        // Index 0 shows the contact text here. Other selections are handled by the dropdown
        // listener, which hides it.
        if (textInfoDropdown.value == 0)
        {
            ShowContactInfo(true);
        }


        int iGroundContact = -1;
        int currentContacti = 0;
        // update debug text
        if (currentContactA == null || currentContactA.Count == 0)
        {
            currentContactA = new List<int>();
            currentContactA.Add(-1);
            currentContactA.Add(-1);
            currentContactA.Add(-1);
            currentContactA.Add(-1);
        }
        // Every entry is cleared to -1 each frame, so joints no longer in contact stop showing
        // yellow.
        for (int i = 0; i < 4; ++i)
        {
            currentContactA[i] = -1;
        }
        for (int i = 0; i < 4; ++i)
        {
            // All four rows are rewritten. For example, with iContacts 2, rows 0 and 1 are white
            // and their ids go into currentContactA, while rows 2 and 3 are gray.
            contactsText[i].text = idArray[i].ToString("D2") + ":" + valueArray[i].ToString("F6") + "  height : " + heightArray[i].ToString("F6");

            if (i < iContacts)
            {
                currentContactA[currentContacti] = idArray[i];
                ++currentContacti;
                contactsText[i].color = Color.white;
            }
            else
            {
                contactsText[i].color = Color.gray;
            }
        }

        chairText.text = "Chair Height : " + chairHeight.ToString("F6");

        // A true on-floor status tints the ground red; otherwise the cached starting color is
        // restored.
        if (bLastOnFloorStatus)
        {
            groundRenderer.material.color = redColorAlpha;
        }
        else
        {
            groundRenderer.material.color = oriGroundColor;
            iGroundContact = -1;
        }

        updateBoneRenderer(iGroundContact);


    }
    
    /// <summary>
    /// Places one joint object for each entry of the controller's bone list. For every entry after
    /// the first, it also places a bone segment between the joint and its parent transform. It
    /// stops when the list is null, empty or starts with an invalid entry; later invalid entries
    /// are logged and skipped. Entries pair with boneObjects by list index, so index i always
    /// reuses boneObjects[i].
    /// </summary>
    void updateBoneRenderer(int iContactJoint)
    {
        if (_mxCtrl == null) return;

        List<cAvatarBone> mxBoneData = _mxCtrl.mxBonesData;

        if (mxBoneData == null)
        {
            return;
        }
        int bonesCount = mxBoneData.Count;
        if (bonesCount == 0)
        {
            return;
        }

        var oFirstBone = mxBoneData[0];
        if (oFirstBone.iBone < 0 || oFirstBone.trBone == null)
        {
            return;
        }
        for (int i = 0; i < bonesCount; ++i)
        {
            var oBone = mxBoneData[i];
            if (oBone.iBone < 0 || oBone.trBone == null)
            {
                Debug.LogWarning("something wrong in mxBonesData " + (i));
                continue;
            }
            Transform lastBone = oBone.trBone.parent;
            float tradius = MOXI.MOXICFunction.MxCGetJointRadius(_mxCtrl.GetMoxiID(), oBone.iBone);

            // create gameobject if not exist          
            if (i >= boneObjects.Count)
            {
                // Grows the pool when the skeleton has more entries than exist; the new pair
                // starts hidden.
                CDebugBone dbgBone = new CDebugBone();
                GameObject jointObj = Object.Instantiate(boneJointPrefab) as GameObject;
                dbgBone.boneJointRenderer = jointObj.GetComponent<Renderer>();
                GameObject boneObj = Object.Instantiate(bonePrefab) as GameObject;
                dbgBone.boneRenderer = boneObj.GetComponent<Renderer>();
                dbgBone.radius = 0.0f;
                boneObjects.Add(dbgBone);
                jointObj.SetActive(false);
                boneObj.SetActive(false);
            }
            // update bone for different color
            Color jointColor;
            // Yellow marks joints whose id was reported in contact this frame.
            if (oBone.iBone > -1 && currentContactA.Contains((int)oBone.iBone))
            {
                jointColor = Color.yellow;
            }
            else
            {
                jointColor = new Color(0.0f, 1.0f, 0.0f, 1.0f);// Color.green;
            }

            // update joints           
            boneObjects[i].boneJointRenderer.transform.position = oBone.trBone.position;
            // The joint is scaled to its diameter, so a radius of 0.05 gives scale 0.1. A zero or
            // negative radius shrinks the joint to 0.0001 and grays it.
            if (tradius > 0.0f)
            {
                boneObjects[i].boneJointRenderer.transform.localScale = Vector3.one * tradius * 2.0f;
                boneObjects[i].boneJointRenderer.material.color = jointColor;
                boneObjects[i].radius = tradius;
            }
            else
            {
                boneObjects[i].boneJointRenderer.transform.localScale = Vector3.one * 0.0001f;
                boneObjects[i].boneJointRenderer.material.color = Color.gray;
                boneObjects[i].radius = tradius;
            }

            // update bones
            if (i > 0)
            {
                // Entry 0 gets no segment, and its joint object is not activated here. Segment
                // width is a tenth of the length, capped at 0.03: length 0.2 gives 0.02 and length
                // 0.5 gives 0.03. A segment no longer than Mathf.Epsilon keeps its previous state,
                // which also avoids assigning a zero forward vector.
                float width = 0.02f;
                boneObjects[i].boneJointRenderer.gameObject.SetActive(true);
                GameObject boneObj = boneObjects[i].boneRenderer.gameObject;
                if (lastBone != null)
                {
                    Vector3 subVec = lastBone.position - oBone.trBone.position;
                    float length = subVec.magnitude;
                    if (length > Mathf.Epsilon)
                    {
                        boneObj.SetActive(true);
                        width = length * 0.1f;
                        width = width > 0.03f ? 0.03f : width;
                        // The segment points from the joint to the parent and sits at their
                        // midpoint, with z scale equal to the length. It therefore spans exactly
                        // joint to parent only if the prefab is one unit long along its local z.
                        boneObj.transform.forward = lastBone.position - oBone.trBone.position;
                        boneObj.transform.position = (lastBone.position + oBone.trBone.position) * 0.5f;
                        boneObj.transform.localScale = new Vector3(width, width, length);
                    }
                }
                else
                {
                    boneObj.SetActive(false);
                }
            }
        }
    }

    void OnDrawGizmos()
    {
    }
}
