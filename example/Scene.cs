/*
 * Builds the host's scene in code, registering every object by name so commands and Show can reach
 * it, and keeps references to the pieces Host reads directly. Every object here comes from Make,
 * which parents it, zeroes its local pose and records it in objects, while Add, Text, Dropdown,
 * Chart and Prefab put components on top. The avatar and the glove hands get finger chains from
 * BuildFingers, and the debug overlay receives its texts, dropdown, toggle, charts, cameras and
 * prefabs through fields set after those objects exist.
 */
using System.Collections.Generic;
using MOXI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's scene, built as the scene file would hold it: cameras, ground, a T-pose avatar, two
/// controllers (the first with gloves), the FPS counter, the info texts, the debug overlay with its
/// charts and the align test.
/// </summary>
public partial class Host
{
    /// <summary>
    /// Every object Make creates, keyed by its name; a repeated name replaces the earlier entry, so
    /// names must stay unique for commands to reach the right object.
    /// </summary>
    public Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
    /// <summary>
    /// The first controller, on channel -1 and driving the avatar; Finger reads this one's device
    /// state.
    /// </summary>
    public MOXIController controller;
    public MOXIGlovesController gloves;
    public Renderer ground;
    public Transform bonesRoot;
    public List<MOXIDebugDataChart> charts = new List<MOXIDebugDataChart>();

    /// <summary>
    /// Joined with a side and a segment these give HumanBodyBones names, such as "Left" + "Thumb" +
    /// "Proximal".
    /// </summary>
    private static readonly string[] fingerNames = { "Thumb", "Index", "Middle", "Ring", "Little" };
    private static readonly string[] segmentNames = { "Proximal", "Intermediate", "Distal" };

    private void Build()
    {
        Camera mainCamera = Add<Camera>("MainCamera", null);
        mainCamera.transform.localPosition = new Vector3(0, 1, -3);
        Camera debugCamera = Add<Camera>("DebugCamera", null);
        ground = Add<Renderer>("Ground", null);
        ground.material.color = Color.gray;

        // T-pose: hands along -x and +x, fingers straight out, thumbs toward +z.
        Animator avatar = Add<Animator>("Avatar", null);
        avatar.gameObject.AddComponent<CheckMatch>();
        // Hips sit at y 1, so the feet at -0.9 end up at world y 0.1, the head at 1.6 and the
        // hands at x ±0.7, y 1.45.
        Transform hips = Place(Make("Hips", avatar.transform), 0, 1, 0);
        Place(Make("LeftFoot", hips), -0.1f, -0.9f, 0);
        Place(Make("RightFoot", hips), 0.1f, -0.9f, 0);
        Place(Make("Head", hips), 0, 0.6f, 0);
        BuildFingers("", "Left", Place(Make("LeftHand", hips), -0.7f, 0.45f, 0), -1);
        BuildFingers("", "Right", Place(Make("RightHand", hips), 0.7f, 0.45f, 0), 1);

        controller = Add<MOXIController>("MOXIController", null);
        controller.mxChannel = -1;
        controller.mxTargetAvatar = avatar;
        controller.mxBeUseGloves = true;
        controller.mxGlovesPort = 39540;
        // The gloves hang under the controller and point back to it through mxController.
        gloves = Add<MOXIGlovesController>("Gloves", controller.transform);
        gloves.mxController = controller;
        VrmHandObjects vrmHand = Add<VrmHandObjects>("VrmHand", gloves.transform);
        vrmHand.leftHandTr = Make("LeftPalm", vrmHand.transform);
        vrmHand.rightHandTr = Make("RightPalm", vrmHand.transform);
        // The "Vrm" prefix keeps these finger names apart from the avatar's; without it they would
        // replace the avatar's fingers in objects.
        BuildFingers("Vrm", "Left", vrmHand.leftHandTr, -1);
        BuildFingers("Vrm", "Right", vrmHand.rightHandTr, 1);

        // A second controller with no avatar and no gloves, reached by "device 0 ..."; "device -1
        // ..." reaches the first one.
        Add<MOXIController>("MOXIController0", null).mxChannel = 0;
        Add<FPSCounter>("FPSCounter", null);

        MOXICommonInfoText infoText = Add<MOXICommonInfoText>("InfoText", null);
        infoText.fpsText = Text("FPSText", infoText.transform, "FPS");
        infoText.fcText = Text("FCText", infoText.transform, "Foot Constraint");

        // The charts come before the overlay, so they are awake before it hides its canvas.
        Transform canvas = Make("DebugCanvas", null);
        Transform contactRoot = Make("ContactRoot", canvas);
        TMP_Text[] contacts = new TMP_Text[4];
        // Four contact texts, Contact0 to Contact3, handed to the overlay as one array.
        for (int i = 0; i < 4; i++)
        {
            contacts[i] = Text("Contact" + i, contactRoot, "");
        }
        TMP_Text chairText = Text("ChairText", canvas, "");
        TMP_Dropdown textInfo = Dropdown("TextInfo", canvas);
        TMP_InputField channel = Add<TMP_InputField>("Channel", canvas);
        Toggle showCharts = Add<Toggle>("ShowCharts", canvas);
        Transform chartRoot = Make("ChartRoot", canvas);
        // Both charts' line roots share x 400 and differ in y, 300 and 100.
        charts.Add(Chart("Chart1", chartRoot, 400, 300));
        charts.Add(Chart("Chart2", chartRoot, 400, 100));

        MOXIDebugInformation debugInformation = Add<MOXIDebugInformation>("DebugInformation", null);
        bonesRoot = Make("BonesRoot", debugInformation.transform);
        debugInformation.contactsText = contacts;
        debugInformation.chairText = chairText;
        debugInformation.groundRenderer = ground;
        debugInformation.boneJointPrefab = Prefab("Joint");
        debugInformation.bonePrefab = Prefab("Bone");
        debugInformation.bonesRoot = bonesRoot;
        debugInformation.mainCamera = mainCamera;
        debugInformation.debugCamera = debugCamera;
        debugInformation.debugCanvas = canvas.gameObject;
        debugInformation.textInfoDropdown = textInfo;
        debugInformation.textContactRoot = contactRoot.gameObject;
        debugInformation.beShowChart = false;
        debugInformation.dataChartToggle = showCharts;
        debugInformation.dataChartRoot = chartRoot.gameObject;
        // A copy, so later changes to the overlay's list don't alter the list Show walks.
        debugInformation.dataChartGPs = new List<MOXIDebugDataChart>(charts);
        debugInformation.debugChannelInput = channel;

        LocalAlignTest align = Add<LocalAlignTest>("LocalAlignTest", null);
        // (x 0.7071068, w 0.7071068) is a 90° turn about x; the src1 chain gets it on all three
        // levels, while the src2 chain keeps the identity Make sets.
        Quaternion startRotation = new Quaternion(0.7071068f, 0, 0, 0.7071068f);
        align.src1 = Make("src1", align.transform);
        align.src11 = Make("src11", align.src1);
        align.src111 = Make("src111", align.src11);
        align.src1.localRotation = align.src11.localRotation = align.src111.localRotation = startRotation;
        align.src2 = Make("src2", align.transform);
        align.src22 = Make("src22", align.src2);
        align.src222 = Make("src222", align.src22);
    }

    /// <summary>
    /// Five fingers of three bones under the hand, named as HumanBodyBones after the prefix;
    /// fSide is -1 for the left hand, 1 for the right.
    /// </summary>
    private void BuildFingers(string sPrefix, string sSide, Transform hand, float fSide)
    {
        // Thumb: the proximal bone steps 0.02 sideways and 0.03 along +z, later bones 0.025 along
        // z. Other fingers: the proximal bone steps 0.08 outward with z 0.03 - 0.015·f, which is
        // 0.015 for the index, 0 for the middle, -0.015 for the ring and -0.03 for the little
        // finger; later bones 0.03 further out. The sign of fSide mirrors the left hand.
        for (int f = 0; f < fingerNames.Length; f++)
        {
            Transform parent = hand;
            for (int s = 0; s < segmentNames.Length; s++)
            {
                // Each segment is parented to the one before it, so a finger forms a chain of
                // three under the hand.
                parent = Make(sPrefix + sSide + fingerNames[f] + segmentNames[s], parent);
                if (f == 0)
                {
                    Place(parent, s == 0 ? 0.02f * fSide : 0, 0, s == 0 ? 0.03f : 0.025f);
                }
                else
                {
                    Place(parent, (s == 0 ? 0.08f : 0.03f) * fSide, 0, s == 0 ? 0.03f - 0.015f * f : 0);
                }
            }
        }
    }

    private MOXIDebugDataChart Chart(string sName, Transform parent, float x, float y)
    {
        MOXIDebugDataChart chart = Add<MOXIDebugDataChart>(sName, parent);
        Transform graph = Make(sName + "Graph", chart.transform);
        // The extra component type goes to the GameObject constructor, so the transform is a
        // RectTransform and the cast holds.
        RectTransform lineRoot = (RectTransform)Make(sName + "Lines", graph, typeof(RectTransform));
        lineRoot.position = new Vector3(x, y, 0);
        chart.maxLinePoint = 100;
        chart.xDelta = 2;
        chart.lineRootRect = lineRoot;
        chart.hoverLine = (RectTransform)Make(sName + "Hover", lineRoot, typeof(RectTransform));
        chart.hoverTextX = Text(sName + "HoverX", chart.hoverLine, "");
        chart.hoverTextY = Text(sName + "HoverY", chart.hoverLine, "");
        chart.hoverTextZ = Text(sName + "HoverZ", chart.hoverLine, "");

        chart.uiObjects = new MOXIDebugInformation.CDebugChart();
        chart.uiObjects.deviceOptions = Dropdown(sName + "Device", chart.transform);
        chart.uiObjects.dataOptions = Dropdown(sName + "Data", chart.transform);
        chart.uiObjects.dataScaleInput = Add<TMP_InputField>(sName + "Scale", chart.transform);
        chart.uiObjects.dataChart = graph.gameObject;
        chart.uiObjects.dataChartX = Add<UGUILine>(sName + "X", lineRoot);
        chart.uiObjects.dataChartY = Add<UGUILine>(sName + "Y", lineRoot);
        chart.uiObjects.dataChartZ = Add<UGUILine>(sName + "Z", lineRoot);
        chart.uiObjects.dataChartX.color = Color.red;
        chart.uiObjects.dataChartY.color = Color.green;
        return chart;
    }

    /// <summary>
    /// An inactive object with a Renderer; its clones are named "Joint(Clone)", which Show counts
    /// under bonesRoot.
    /// </summary>
    private Object Prefab(string sName)
    {
        GameObject prefab = Make(sName, null).gameObject;
        prefab.AddComponent<Renderer>();
        prefab.SetActive(false);
        return prefab;
    }

    private TMP_Dropdown Dropdown(string sName, Transform parent)
    {
        TMP_Dropdown dropdown = Add<TMP_Dropdown>(sName, parent);
        dropdown.captionText = Text(sName + "Caption", dropdown.transform, "");
        return dropdown;
    }

    private TMP_Text Text(string sName, Transform parent, string sText)
    {
        TMP_Text text = Add<TMP_Text>(sName, parent);
        text.text = sText;
        return text;
    }

    private T Add<T>(string sName, Transform parent) where T : Component, new()
    {
        return Make(sName, parent).gameObject.AddComponent<T>();
    }

    /// <summary>
    /// SetParent(null) leaves the object at the root; the local position and rotation are reset
    /// after parenting, so every new object starts at its parent's origin.
    /// </summary>
    private Transform Make(string sName, Transform parent, params System.Type[] components)
    {
        GameObject go = new GameObject(sName, components);
        go.transform.SetParent(parent);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        objects[sName] = go;
        return go.transform;
    }

    /// <summary>
    /// Returns the transform so a call can wrap Make and be passed on, as in the hand and finger
    /// setup.
    /// </summary>
    private static Transform Place(Transform t, float x, float y, float z)
    {
        t.localPosition = new Vector3(x, y, z);
        return t;
    }
}
