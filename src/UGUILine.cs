/*
 * Builds the mesh for a UI line graph. It draws one fixed-width quad along each segment between
 * consecutive points in the graphic's colour. It then draws a square at each point in that point's
 * entry of pointColors, which the points setter keeps the same length as the points.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A polyline through points in the line colour, with a square of pointWidth at each point in
/// that point's colour.
/// </summary>
public class UGUILine : Graphic
{
    private Vector2[] arrPoints = new Vector2[0];
    public Color[] pointColors = new Color[0];
    public float pointWidth = 1.0f;
    private const float fLineWidth = 1.0f;

    public Vector2[] points
    {
        get
        {
            return arrPoints;
        }

        set
        {
            // Callers only size the points, so the point colours are sized with them.
            arrPoints = value;
            // A new length replaces the colours with default ones, all components zero, so callers
            // must set colours after setting points; an unchanged length keeps them.
            if (pointColors.Length != arrPoints.Length)
            {
                pointColors = new Color[arrPoints.Length];
            }
        }
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        // Starting at 1 pairs each point with the one before it, so fewer than two points draw no
        // segments.
        for (int i = 1; i < arrPoints.Length; i++)
        {
            Vector2 dir = (arrPoints[i] - arrPoints[i - 1]).normalized;
            // The unit perpendicular is scaled by half the width; a direction of (1,0) gives side
            // (0,0.5), a band 0.5 either side.
            Vector2 side = new Vector2(-dir.y, dir.x) * (fLineWidth * 0.5f);
            AddQuad(vh, arrPoints[i - 1] - side, arrPoints[i - 1] + side, arrPoints[i] + side, arrPoints[i] - side, color);
        }

        // With pointWidth 1, each square's corners sit at ±0.5 from the point.
        float half = pointWidth * 0.5f;
        for (int i = 0; i < arrPoints.Length; i++)
        {
            Vector2 p = arrPoints[i];
            AddQuad(vh, new Vector2(p.x - half, p.y - half), new Vector2(p.x - half, p.y + half), new Vector2(p.x + half, p.y + half), new Vector2(p.x + half, p.y - half), pointColors[i]);
        }
    }

    private void AddQuad(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color col)
    {
        // Corners are passed in perimeter order, which AddUIVertexQuad takes as the quad's
        // outline.
        UIVertex[] quad = new UIVertex[4];
        quad[0].position = a;
        quad[1].position = b;
        quad[2].position = c;
        quad[3].position = d;
        for (int i = 0; i < 4; i++)
        {
            quad[i].color = col;
        }
        vh.AddUIVertexQuad(quad);
    }
}
