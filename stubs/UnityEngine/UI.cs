// Stand-in for Unity's UI package: Graphic with its mesh rebuild, VertexHelper (vertices only, no
// renderer behind it) and Toggle.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color color;
    }

    public class VertexHelper
    {
        private List<UIVertex> lstVertices = new List<UIVertex>();

        public void Clear()
        {
            lstVertices.Clear();
        }

        public void AddUIVertexQuad(UIVertex[] verts)
        {
            lstVertices.AddRange(verts);
        }
    }

    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        private VertexHelper mesh = new VertexHelper();

        /// <summary>
        /// Rebuilds the graphic's mesh at once.
        /// </summary>
        public void SetVerticesDirty()
        {
            OnPopulateMesh(mesh);
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }

    public class Toggle : MonoBehaviour
    {
        private bool bIsOn;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get { return bIsOn; }
            set
            {
                if (bIsOn == value) return;
                bIsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
