/*
 * Shows two on-screen readings: a render frame rate averaged from Unity's frame times, and a rate
 * polled from MOXIManager's GetAcquringFPS. Update refreshes the cached strings and integer, and
 * OnGUI only draws them, so the labels can lag the measurement by up to one frame. A button drawn
 * in the same OnGUI pass logs the channel and version strings for every non-null controller that
 * MOXIManager returns.
 */
using System.Collections.Generic;
using UnityEngine;

using MOXI;

public class FPSCounter : MonoBehaviour
{
    private string sFPS = "FPS : ";
    private string sTFPS = "Thread FPS : ";
    private int iFPS;

    private GUIStyle sStyle = GUIStyle.none;
    

    private float fThreadFPSTime;

    private float fDeltaTime;
    private float fAverageTime;
    private int iDeltaCount;
    
    // Start is called before the first frame update
    void Start()
    {
        sStyle = new GUIStyle();
        sStyle.normal.textColor = Color.green; // font color
        sStyle.fontSize = 36;       //font size
    }

    // Update is called once per frame
    void Update()
    {
        iDeltaCount++;
        fDeltaTime += Time.deltaTime;

        // The counter is incremented before this test, so each average spans 11 frames; for
        // example, 11 frames totalling 0.1833 s give 0.01667 s per frame, and 60 is displayed.
        if (iDeltaCount > 10)
        {
            fAverageTime = fDeltaTime / iDeltaCount;
            int fps = Mathf.RoundToInt(1.0f / fAverageTime);
            iDeltaCount = 0;
            fDeltaTime = 0;
            sFPS = "FPS : " + fps.ToString();
        }

        // This rate is polled on accumulated time rather than every frame, and iFPS keeps the last
        // polled value between polls.
        fThreadFPSTime += Time.deltaTime;
        if (fThreadFPSTime >= 0.5f)
        {
            iFPS = MOXIManager.Instance().GetAcquringFPS();
            fThreadFPSTime -= 1.0f;
        }
    }

    void OnGUI()
    {
        GUI.Label(new Rect(10, 10, 400, 80), sTFPS + iFPS.ToString(), sStyle);
        GUI.Label(new Rect(10, 90, 400, 80), sFPS, sStyle);

        if (GUI.Button(new Rect(10, 170, 200, 40), "Get Version"))
        {
            List<MOXIController> lstControllers = MOXIManager.Instance().GetMxControllers();
            foreach(MOXIController oController in lstControllers)
            {
                if (oController == null) continue;

                int channel = oController.mxChannel;
                string sTransponderVersion = oController.GetTransponderVersion();
                string sHubVersion = oController.GetHubVersion();
                string sMotiVersion = oController.GetMOTiVersion();
                
                Debug.Log(string.Format("Channel {0}", channel));
                Debug.Log("TransponderVersion: " + sTransponderVersion + " HubVersion: " + sHubVersion + " MOTiVersion: " + sMotiVersion);
            }
 
        }
    }

}
