// Stand-in for the Unity engine's player: the scene's objects, the frame loop that sends the script
// messages, and the engine services the scripts call (Time, Debug, GUI, Input, Gizmos).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static List<GameObject> lstObjects = new List<GameObject>();
        // Scripts in the order the scene created them.
        internal static List<MonoBehaviour> lstBehaviours = new List<MonoBehaviour>();
        internal static List<KeyValuePair<MonoBehaviour, IEnumerator>> lstCoroutines = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();
        private static Dictionary<(Type, string), MethodInfo> messageTable = new Dictionary<(Type, string), MethodInfo>();
        private static bool bLoaded = false;

        /// <summary>
        /// Loads the built scene: Awake, then OnEnable, of each active script in creation order.
        /// </summary>
        public static void Load()
        {
            bLoaded = true;
            foreach (MonoBehaviour mb in lstBehaviours.ToArray()) Wake(mb);
        }

        /// <summary>
        /// Drops the scene: every object is destroyed and the clock starts again.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in lstObjects.ToArray()) go.DestroyTree();
            lstObjects.Clear();
            lstBehaviours.Clear();
            lstCoroutines.Clear();
            bLoaded = false;
            Time.time = 0;
            GUI.lstLabels.Clear();
            GUI.sPressed = null;
        }

        public static void RunFrame(float fDeltaTime)
        {
            Time.deltaTime = fDeltaTime;
            Time.time += fDeltaTime;
            foreach (MonoBehaviour mb in lstBehaviours.ToArray())
            {
                if (!mb.bRunning || mb.bStarted) continue;
                mb.bStarted = true;
                Send(mb, "Start");
            }
            SendAll("Update");
            foreach (KeyValuePair<MonoBehaviour, IEnumerator> routine in lstCoroutines.ToArray())
            {
                if (!routine.Key || !routine.Key.gameObject.activeInHierarchy || !routine.Value.MoveNext()) lstCoroutines.Remove(routine);
            }
            SendAll("LateUpdate");
            GUI.lstLabels.Clear();
            SendAll("OnGUI");
            GUI.sPressed = null;
            Gizmos.iLines = 0;
            SendAll("OnDrawGizmos");
        }

        private static void SendAll(string sMessage)
        {
            foreach (MonoBehaviour mb in lstBehaviours.ToArray())
            {
                if (mb.bRunning && mb.bStarted) Send(mb, sMessage);
            }
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (!bLoaded || mb.bDestroyed || !mb.gameObject.activeInHierarchy) return;
            if (!mb.bAwoken)
            {
                mb.bAwoken = true;
                Send(mb, "Awake");
            }
            // Awake may have deactivated the object again.
            if (mb.bRunning || !mb.enabled || !mb.gameObject.activeInHierarchy) return;
            mb.bRunning = true;
            Send(mb, "OnEnable");
        }

        internal static void Sleep(MonoBehaviour mb)
        {
            if (!mb.bRunning) return;
            mb.bRunning = false;
            Send(mb, "OnDisable");
        }

        /// <summary>
        /// Calls the script's message method if it has one; an exception is printed and the frame
        /// goes on.
        /// </summary>
        internal static void Send(MonoBehaviour mb, string sMessage)
        {
            (Type, string) key = (mb.GetType(), sMessage);
            MethodInfo method;
            if (!messageTable.TryGetValue(key, out method))
            {
                method = mb.GetType().GetMethod(sMessage, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                messageTable[key] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine(message);
        }
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;

        public static GUIStyle none { get { return new GUIStyle(); } }
    }

    public static class GUI
    {
        // The labels of the last OnGUI pass, and the button the user pressed for the next one.
        public static List<string> lstLabels = new List<string>();
        public static string sPressed;

        public static void Label(Rect position, string text, GUIStyle style)
        {
            lstLabels.Add(text);
        }

        public static bool Button(Rect position, string text)
        {
            return text == sPressed;
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition;
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }
    }

    public static class Gizmos
    {
        public static Color color;
        // Lines drawn in the last gizmo pass.
        public static int iLines;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
            iLines++;
        }
    }
}
