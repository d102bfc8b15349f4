/*
 * Holds two on-screen text labels, a frame-rate line and a foot-constraint status line, behind a
 * static instance that other code reaches through Instance(). Each label is shown or hidden by
 * activating its GameObject, and UpdateFCText picks one of two fixed strings from a bool.
 */
using UnityEngine;

public class MOXICommonInfoText : MonoBehaviour
{
    public static MOXICommonInfoText _instance = null;

    public TMPro.TMP_Text fpsText;
    public TMPro.TMP_Text fcText;


    public static MOXICommonInfoText Instance()
    {
        return _instance;
    }

    // Awake is called when the script instance is being loaded.
    void Awake()
    {
        // The last instance to run Awake wins, and Instance() returns null before any Awake has
        // run.
        _instance = this;
    }


    public void EnableFPSText(bool bEnable)
    {
        fpsText.gameObject.SetActive(bEnable);
    }

    public bool IsEnableFPSText()
    {
        return fpsText.gameObject.activeSelf;
   }
    public void UpdateFPSText(string str)
    {
        fpsText.text = str;
    }

    public void EnableFCText(bool bEnable)
    {
        fcText.gameObject.SetActive(bEnable);
    }

    public bool IsEnableFCText()
    {
        return fcText.gameObject.activeSelf;
    }

    public void UpdateFCText(bool bEnable)
    {
        if (bEnable)
            fcText.text = "Foot Constraint : On";
        else
            fcText.text = "Foot Constraint : Off";
    }

}
