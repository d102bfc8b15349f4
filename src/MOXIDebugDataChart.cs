/*
 * Drives a three-series debug chart. It sizes the X, Y and Z line point buffers, keeps a
 * user-editable data scale, and turns the mouse position over the chart into a frame index. Frames
 * run leftwards from the chart origin, xDelta units apart, and the hover maths maps between local
 * x and frame index in both directions. Pointer enter and leave calls arm and disarm the hover
 * check, Update computes hoverFrame, and ShowHoverInfo and the UpdateHoverText methods then place
 * the hover line and fill its labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class MOXIDebugDataChart : MonoBehaviour
{
    private float fDataScale = 10.0f;
    /// <summary>
    /// A value of -1 means no frame is hovered; it is reset on both pointer enter and pointer
    /// leave.
    /// </summary>
    private int iHoverFrame = -1;
    public int maxLinePoint = 0;

    public float xDelta = 0;
    public RectTransform lineRootRect;
    public RectTransform hoverLine;

    public TMPro.TMP_Text hoverTextX;
    public TMPro.TMP_Text hoverTextY;
    public TMPro.TMP_Text hoverTextZ;

    public MOXIDebugInformation.CDebugChart uiObjects;

    public float dataScale
    {
        get
        {
            return fDataScale;
        }

        set
        {
            fDataScale = value;
        }
    }

    public int hoverFrame
    {
        get
        {
            return iHoverFrame;
        }
    }


    private bool bCheckPointer = false;
    private float fHoverTimer = 0.0f;
    
    // Start is called before the first frame update
    public void Awake()
    {
        // The buffers are allocated once here, so maxLinePoint must be set before Awake runs;
        // changing it later does not resize them.
        uiObjects.dataChartX.points = new Vector2[maxLinePoint];
        uiObjects.dataChartY.points = new Vector2[maxLinePoint];
        uiObjects.dataChartZ.points = new Vector2[maxLinePoint];

        uiObjects.dataScaleInput.text = fDataScale.ToString();
        uiObjects.dataScaleInput.onEndEdit.AddListener(OnDataScaleInputEndEdit);

        hoverLine.gameObject.SetActive(false);
    }
    
    public void OnDataScaleInputEndEdit(string str)
    {
        // Input that fails to parse leaves dataScale unchanged.
        float scale;
        if(float.TryParse(str, out scale))
        {
            dataScale = scale;
        }
    }

    public void OnPointerEnterChart()
    {
        bCheckPointer = true;
        fHoverTimer = 0.0f;
        iHoverFrame = -1;
    }

    public void OnPointerLeaveChart()
    {
        bCheckPointer = false;
        fHoverTimer = 0.0f;
        iHoverFrame = -1;
    }
    
    // Update is called once per frame
    public void Update()
    {
        if (bCheckPointer)
        {
            // Hover tracking starts only after the pointer has been over the chart for more than
            // 0.1 s.
            if (fHoverTimer > 0.1f)
            {
                Vector3 mousePosition = Input.mousePosition;
                Vector2 localPos;
                // A null camera is what Unity expects for a screen-space overlay canvas.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(lineRootRect, mousePosition, null, out localPos);

                float fLocalPosX = -(localPos.x + 1);

                // Example: with xDelta 2, a local x of -21 gives -(-21 + 1) / 2 = 10, so frame 10;
                // ShowHoverInfo inverts this and places the line back at x = -21.
                iHoverFrame = Mathf.RoundToInt(fLocalPosX / xDelta);
            }

            fHoverTimer += Time.deltaTime;
        }
    }

    public void ShowHoverInfo(bool bShow, bool bShowTextX, bool bShowTextY, bool bShowTextZ)
    {
        if (hoverLine.gameObject.activeSelf != bShow)
        {
            hoverLine.gameObject.SetActive(bShow);
        }

        if (bShow)
        {
            Vector2 pos = Vector2.zero;
            pos.x = -iHoverFrame * xDelta - 1;
            hoverLine.anchoredPosition = pos;
            hoverTextX.enabled = bShowTextX;
            hoverTextY.enabled = bShowTextY;
            hoverTextZ.enabled = bShowTextZ;
        }
    }

    public void UpdateHoverTextX(string prefix, float fValue)
    {
        hoverTextX.text = prefix + fValue.ToString("F6");
    }

    public void UpdateHoverTextY(string prefix, float fValue)
    {
        hoverTextY.text = prefix + fValue.ToString("F6");
    }

    public void UpdateHoverTextZ(string prefix, float fValue)
    {
        hoverTextZ.text = prefix + fValue.ToString("F6");
    }
}
