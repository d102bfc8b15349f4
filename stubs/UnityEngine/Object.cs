// Stand-in for the Unity engine's object model: objects, GameObjects, components and the
// transform hierarchy. Script messages go through EngineLoop, as the engine sends them.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool bDestroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.bDestroyed;
        }

        /// <summary>
        /// Clones a GameObject with its components; each cloned renderer gets its own material.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            // Only the source's own components are copied and its children are not, while Unity
            // clones the whole hierarchy; passing a component instead of a GameObject throws here.
            GameObject source = (GameObject)original;
            GameObject clone = new GameObject(source.name + "(Clone)");
            clone.bActive = source.bActive;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            clone.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                clone.Attach(c.Clone());
            }
            clone.Refresh();
            return clone;
        }

        /// <summary>
        /// Destruction happens inside this call, so OnDisable and OnDestroy run and the object
        /// tests false at once, while Unity waits until the end of the frame; Unity also accepts a
        /// single component, which throws here.
        /// </summary>
        public static void Destroy(Object obj)
        {
            ((GameObject)obj).DestroyTree();
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool bActive = true;

        /// <summary>
        /// Of the listed types only RectTransform is looked at, to pick the transform; Unity also
        /// adds each other listed type as a component.
        /// </summary>
        public GameObject(string name, params System.Type[] components)
        {
            this.name = name;
            // A UI object's transform is its RectTransform.
            transform = System.Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            Attach(transform);
            EngineLoop.lstObjects.Add(this);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return bActive; } }
        public bool activeInHierarchy { get { return bActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (bActive == value) return;
            bActive = value;
            Refresh();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            Attach(c);
            if (c is MonoBehaviour mb) EngineLoop.Wake(mb);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t) return t;
            }
            return default(T);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.lstBehaviours.Add(mb);
        }

        /// <summary>
        /// Sends Awake/OnEnable or OnDisable to the scripts of this object and its children whose
        /// state in the hierarchy has changed.
        /// </summary>
        internal void Refresh()
        {
            foreach (Component c in components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                if (activeInHierarchy) EngineLoop.Wake(mb);
                else EngineLoop.Sleep(mb);
            }
            foreach (Transform child in transform) child.gameObject.Refresh();
        }

        internal void DestroyTree()
        {
            if (bDestroyed) return;
            foreach (Transform child in transform) child.gameObject.DestroyTree();
            foreach (Component c in components)
            {
                if (c is MonoBehaviour mb)
                {
                    EngineLoop.Sleep(mb);
                    if (mb.bAwoken) EngineLoop.Send(mb, "OnDestroy");
                    EngineLoop.lstBehaviours.Remove(mb);
                }
                c.bDestroyed = true;
            }
            bDestroyed = true;
            transform.SetParent(null);
            EngineLoop.lstObjects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component Clone()
        {
            // MemberwiseClone copies every field, private ones too, and the clone shares
            // referenced objects such as lists and events with the original, while Unity copies
            // only serialized fields.
            return (Component)MemberwiseClone();
        }
    }

    public class Behaviour : Component
    {
        private bool bEnabled = true;

        public bool enabled
        {
            get { return bEnabled; }
            set
            {
                if (bEnabled == value) return;
                bEnabled = value;
                if (this is MonoBehaviour mb)
                {
                    if (value) EngineLoop.Wake(mb);
                    else EngineLoop.Sleep(mb);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool bAwoken;
        internal bool bStarted;
        // Between OnEnable and OnDisable: the frame loop sends this script its messages.
        internal bool bRunning;

        /// <summary>
        /// Runs the coroutine to its first yield now, then one step a frame after Update.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // The yielded value is never read, so a yield of WaitForSeconds or of a nested routine
            // still resumes on the next frame, where Unity would wait on it.
            if (routine.MoveNext()) EngineLoop.lstCoroutines.Add(new KeyValuePair<MonoBehaviour, IEnumerator>(this, routine));
        }

        internal override Component Clone()
        {
            MonoBehaviour clone = (MonoBehaviour)base.Clone();
            clone.bAwoken = clone.bStarted = clone.bRunning = false;
            return clone;
        }
    }

    public class Transform : Component, IEnumerable
    {
        private List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        // Scale stays with the object itself; children are placed without their parents' scale.
        public Vector3 localScale = Vector3.one;

        public Transform parent { get; private set; }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// Moves this transform under the new parent, keeping its world position and rotation.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            if (parent != null) parent.children.Remove(this);
            parent = newParent;
            if (parent != null) parent.children.Add(this);
            position = worldPosition;
            rotation = worldRotation;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }

    public class Material
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public Material material = new Material();

        internal override Component Clone()
        {
            Renderer clone = (Renderer)base.Clone();
            clone.material = new Material { color = material.color };
            return clone;
        }
    }

    public class Camera : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// The avatar's bones are the descendants named as the HumanBodyBones value.
        /// </summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            return FindDescendant(transform, humanBoneId.ToString());
        }

        private static Transform FindDescendant(Transform parent, string sName)
        {
            foreach (Transform child in parent)
            {
                if (child.name == sName) return child;
                Transform found = FindDescendant(child, sName);
                if (found != null) return found;
            }
            return null;
        }
    }

    public enum HumanBodyBones
    {
        Hips,
        LeftFoot,
        RightFoot,
        Head,
        LeftHand,
        RightHand,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal,
        LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
        LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal,
        LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
        LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal,
        RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
        RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal,
        RightRingProximal, RightRingIntermediate, RightRingDistal,
        RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
        LastBone
    }
}
