/*
 * Reads commands from standard input one line at a time and turns each into an action on the
 * scene, the engine loop, the glove link or a controller's device state, printing results and
 * errors to standard output. The constructor builds the scene and loads the engine before the
 * first line is read, so every command can find the named objects and the controller and gloves
 * fields that Build fills in. Execute strips a '#' comment, splits the rest on spaces and
 * dispatches on the first word, with Rest, Float and Find parsing the remaining words. An
 * exception from a malformed command is printed, and the loop goes on with the next line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using MOXI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The engine's part: builds and loads the scene, then runs frames and plays the user, the glove
/// software and the device from commands on standard input, one a line.
/// </summary>
public partial class Host
{
    public static void Main()
    {
        Host host = new Host();
        string sLine;
        // ReadLine gives null only at the end of input, which ends the program; empty lines still
        // reach Execute and are skipped there.
        while ((sLine = Console.ReadLine()) != null)
        {
            host.Execute(sLine);
        }
    }

    public Host()
    {
        // Build fills objects and the controller, gloves, ground, bonesRoot and charts fields that
        // the commands and Show read, so it runs before any line is executed.
        Build();
        EngineLoop.Load();
    }

    public void Execute(string sLine)
    {
        // Everything from the first '#' on is dropped, so "frames 10 # settle" runs as "frames
        // 10"; a '#' can't appear inside typed text or a label.
        int iComment = sLine.IndexOf('#');
        string s = (iComment >= 0 ? sLine.Substring(0, iComment) : sLine).Trim();
        if (s.Length == 0) return;
        // RemoveEmptyEntries makes runs of spaces act as one separator; w[0] always exists because
        // the trimmed line is known to be non-empty.
        string[] w = s.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Missing words raise IndexOutOfRangeException, bad numbers FormatException, unknown
        // object names KeyNotFoundException; all land in the catch below.
        try
        {
            switch (w[0])
            {
                case "frames":
                    // The optional third word is the frame time in seconds; without it each frame
                    // lasts 1/60 s, about 0.0167. "frames 3 0.1" runs three frames of 0.1 s.
                    float fDeltaTime = w.Length > 2 ? Float(w[2]) : 1.0f / 60.0f;
                    // A count of zero or less runs no frame.
                    for (int i = int.Parse(w[1]); i > 0; i--) EngineLoop.RunFrame(fDeltaTime);
                    break;
                case "show": Show(); break;
                // The label is everything after the first word, so it may hold spaces: "click Load
                // Avatar" sets "Load Avatar".
                case "click": GUI.sPressed = Rest(s, 1); break;
                // The second number is the option index of the named dropdown.
                case "select": Find<TMP_Dropdown>(w[1]).value = int.Parse(w[2]); break;
                case "type":
                    TMP_InputField field = Find<TMP_InputField>(w[1]);
                    field.text = Rest(s, 2);
                    // Assigning text alone doesn't fire onEndEdit, so listeners see the typed
                    // value only through this explicit call.
                    field.onEndEdit.Invoke(field.text);
                    break;
                // Any word other than "on" turns the toggle off.
                case "toggle": Find<Toggle>(w[1]).isOn = w[2] == "on"; break;
                case "pointer":
                    // "pointer CHART enter" simulates the pointer entering the chart; any other
                    // word is treated as leaving.
                    if (w[2] == "enter") Find<MOXIDebugDataChart>(w[1]).OnPointerEnterChart();
                    else Find<MOXIDebugDataChart>(w[1]).OnPointerLeaveChart();
                    break;
                case "mouse": Input.mousePosition = new Vector3(Float(w[1]), Float(w[2]), 0); break;
                // The four numbers are x, y, z, w, the order of the Quaternion constructor,
                // applied as the object's local rotation.
                case "rotate": objects[w[1]].transform.localRotation = new Quaternion(Float(w[2]), Float(w[3]), Float(w[4]), Float(w[5])); break;
                case "pose":
                    Transform t = objects[w[1]].transform;
                    Console.WriteLine(w[1] + " local " + t.localRotation + " world " + t.rotation);
                    break;
                case "debug": MOXIDebugInformation.instance.EnableDebug(w[1] == "on"); break;
                case "info": Info(w[1], Rest(s, 2)); break;
                case "vmc":
                    // "vmc BONE x y z w" sends the bone name, a zero position and the given
                    // rotation; the type tags come out as ",sfffffff" since the 0f literals are
                    // floats too.
                    SendOsc(gloves.port, "/VMC/Ext/Bone/Pos", w[1], 0f, 0f, 0f, Float(w[2]), Float(w[3]), Float(w[4]), Float(w[5]));
                    break;
                case "finger": Finger(w[1]); break;
                case "port": gloves.UpdatePort(int.Parse(w[1])); break;
                case "pick":
                    MOXIAvatarLoader.Create().LoadModelFromFilePicker("Load Avatar",
                        (path) => Console.WriteLine("Avatar selected: " + path),
                        (error) => Console.WriteLine("Avatar error: " + error));
                    break;
                // GetMOXIController gives null for a channel no controller has, and Device then
                // throws on GetMoxiID, which the catch prints.
                case "device": Device(MOXIManager.Instance().GetMOXIController(int.Parse(w[1])), w); break;
                default: Console.WriteLine("unknown command: " + s); break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
    }

    /// <summary>
    /// "info fps on", "info fc off", "info fps-text 60" or "info fc-text on"; the last one passes a
    /// bool, not the text.
    /// </summary>
    private void Info(string sWhat, string sArgument)
    {
        MOXICommonInfoText infoText = MOXICommonInfoText.Instance();
        switch (sWhat)
        {
            case "fps": infoText.EnableFPSText(sArgument == "on"); break;
            case "fc": infoText.EnableFCText(sArgument == "on"); break;
            case "fps-text": infoText.UpdateFPSText(sArgument); break;
            case "fc-text": infoText.UpdateFCText(sArgument == "on"); break;
            default: Console.WriteLine("unknown info: " + sWhat); break;
        }
    }

    private void Finger(string sBone)
    {
        // Enum.Parse throws on a name that isn't a HumanBodyBones member, and the table lookup
        // throws for bones without a device id.
        eDeviceID eID = MOXICFunction.HUMAN_BONE_TO_MOXI_DEVICE[Enum.Parse<HumanBodyBones>(sBone)];
        Quaternion gloveRotation;
        bool bFromGloves = gloves.TryGetFingerQuaternion(eID, out gloveRotation);
        float[] quat;
        // Reads the host's first controller, not a channel given on the line; GetDeviceState
        // creates an empty state if the id has none yet.
        bool bOnDevice = MOXICFunction.GetDeviceState(controller.GetMoxiID()).rotations.TryGetValue((int)eID, out quat);
        // Stored rotations are in (w, x, y, z) order, so the Quaternion is built from quat[1],
        // quat[2], quat[3], quat[0] to get Unity's x, y, z, w.
        Console.WriteLine(sBone + " (" + eID + ") gloves " + (bFromGloves ? gloveRotation.ToString() : "none")
            + " device " + (bOnDevice ? new Quaternion(quat[1], quat[2], quat[3], quat[0]).ToString() : "none"));
    }

    /// <summary>
    /// Feeds the device of that controller: device CH status S | raw DEV a0..a8 | gait DEV G |
    /// floor 0|1 | chair H | zero HIP FOOT | contacts DEV:VALUE:HEIGHT... | radius R |
    /// slide X Y Z | version T H M.
    /// </summary>
    private static void Device(MOXIController oController, string[] w)
    {
        // An unseen moxi id gets a fresh state here, so device commands may come before any other
        // data for that controller.
        cDeviceState state = MOXICFunction.GetDeviceState(oController.GetMoxiID());
        switch (w[2])
        {
            case "status": state.iStatus = int.Parse(w[3]); break;
            case "raw":
                float[] values = new float[9];
                // The nine values are w[4] to w[12]; with fewer words the parse throws before
                // AddRawSample, so no partial sample is stored or counted.
                for (int i = 0; i < 9; i++) values[i] = Float(w[4 + i]);
                state.AddRawSample((int)Enum.Parse<eDeviceID>(w[3]), values);
                break;
            case "gait": state.gaits[(int)Enum.Parse<eDeviceID>(w[3])] = int.Parse(w[4]); break;
            case "floor": state.bOnFloor = w[3] == "1"; break;
            case "chair": state.fChairHeight = Float(w[3]); break;
            case "zero":
                state.fHipZeroLevel = Float(w[3]);
                state.fFootZeroLevel = Float(w[4]);
                break;
            case "contacts":
                // The lists are cleared first, so "contacts" with no entries removes all contacts;
                // each entry looks like "LFoot_Accel:0.8:0.02" for id, value and height.
                state.lstContactIDs.Clear();
                state.lstContactValues.Clear();
                state.lstContactHeights.Clear();
                for (int i = 3; i < w.Length; i++)
                {
                    string[] contact = w[i].Split(':');
                    state.lstContactIDs.Add((int)Enum.Parse<eDeviceID>(contact[0]));
                    state.lstContactValues.Add(Float(contact[1]));
                    state.lstContactHeights.Add(Float(contact[2]));
                }
                break;
            case "radius": state.fJointRadius = Float(w[3]); break;
            case "slide":
                // X, Y and Z go into debug data items 101, 102 and 103, the range MxCGetDebugData
                // copies out.
                for (int i = 0; i < 3; i++) state.debugData[101 + i] = Float(w[3 + i]);
                break;
            case "version":
                state.sTransponderVersion = w[3];
                state.sHubVersion = w[4];
                state.sMOTiVersion = w[5];
                break;
            default: Console.WriteLine("unknown device command: " + w[2]); break;
        }
    }

    /// <summary>
    /// Prints the screen: GUI labels, shown texts, the ground, the shown chart lines with their
    /// hover, the debug skeleton and the gizmos.
    /// </summary>
    private void Show()
    {
        foreach (string sLabel in GUI.lstLabels) Console.WriteLine("label: " + sLabel);
        foreach (KeyValuePair<string, GameObject> pair in objects)
        {
            TMP_Text text = pair.Value.GetComponent<TMP_Text>();
            // Texts that are disabled or sit under an inactive object are skipped, so the listing
            // shows only what would be visible.
            if (text == null || !text.enabled || !pair.Value.activeInHierarchy) continue;
            Console.WriteLine("text " + pair.Key + ": " + text.text + (text.color == Color.gray ? "  [grey]" : ""));
        }
        Console.WriteLine("ground: " + ground.material.color);
        foreach (MOXIDebugDataChart chart in charts)
        {
            foreach (UGUILine line in new UGUILine[] { chart.uiObjects.dataChartX, chart.uiObjects.dataChartY, chart.uiObjects.dataChartZ })
            {
                if (!line.enabled || !line.gameObject.activeInHierarchy) continue;
                StringBuilder points = new StringBuilder("line " + line.name + ":");
                // Only the first three points of a line are printed, each with its color.
                for (int i = 0; i < 3 && i < line.points.Length; i++) points.Append(" " + line.points[i] + " " + line.pointColors[i]);
                Console.WriteLine(points);
            }
            if (chart.hoverLine.gameObject.activeInHierarchy)
            {
                Console.WriteLine("hover " + chart.name + ": frame " + chart.hoverFrame + " at x " + chart.hoverLine.anchoredPosition.x);
            }
        }
        int iJoints = 0;
        int iContacts = 0;
        // Only direct children of bonesRoot are checked; instantiated joints carry the "(Clone)"
        // suffix, and yellow ones count as in contact.
        foreach (Transform child in bonesRoot)
        {
            if (child.name != "Joint(Clone)" || !child.gameObject.activeInHierarchy) continue;
            iJoints++;
            if (child.GetComponent<Renderer>().material.color == Color.yellow) iContacts++;
        }
        Console.WriteLine("joints: " + iJoints + " shown, " + iContacts + " in contact");
        Console.WriteLine("gizmo lines: " + Gizmos.iLines);
    }

    /// <summary>
    /// Sends one OSC message by UDP to this machine, as the glove software does.
    /// </summary>
    public static void SendOsc(int iPort, string sAddress, params object[] values)
    {
        List<byte> data = new List<byte>();
        WriteOscString(data, sAddress);
        StringBuilder tags = new StringBuilder(",");
        // Each value must be a string, int or float: any other type gets tag 'f' and then fails
        // the float cast below.
        foreach (object value in values) tags.Append(value is string ? 's' : value is int ? 'i' : 'f');
        WriteOscString(data, tags.ToString());
        foreach (object value in values)
        {
            if (value is string sValue)
            {
                WriteOscString(data, sValue);
                continue;
            }
            int iBits = value is int iValue ? iValue : BitConverter.SingleToInt32Bits((float)value);
            byte[] bytes = BitConverter.GetBytes(iBits);
            // OSC numbers are big-endian, so the bytes are reversed on little-endian machines.
            if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
            data.AddRange(bytes);
        }
        using (UdpClient udp = new UdpClient())
        {
            // The packet goes to the loopback address on the given port, one datagram per call.
            udp.Send(data.ToArray(), data.Count, "127.0.0.1", iPort);
        }
    }

    private static void WriteOscString(List<byte> data, string s)
    {
        data.AddRange(Encoding.UTF8.GetBytes(s));
        // The do-while always adds at least one zero, keeping the string terminated: "/VMC" (4
        // bytes) gets four zeros for 8 bytes, "abc" gets one for 4. Padding by the whole buffer's
        // length works because everything written before is already a multiple of 4.
        do data.Add(0); while (data.Count % 4 != 0);
    }

    private T Find<T>(string sName)
    {
        // An unknown name throws KeyNotFoundException; a known object without that component gives
        // null.
        return objects[sName].GetComponent<T>();
    }

    private static string Rest(string s, int iWords)
    {
        // Splitting into at most iWords + 1 parts keeps the tail whole: Rest("type Channel 3 x",
        // 2) gives "3 x", and a line with only two words gives "".
        string[] parts = s.Split(' ', iWords + 1, StringSplitOptions.RemoveEmptyEntries);
        return parts.Length > iWords ? parts[iWords] : "";
    }

    private static float Float(string s)
    {
        // InvariantCulture makes "0.5" parse the same whatever the machine's locale.
        return float.Parse(s, CultureInfo.InvariantCulture);
    }
}
