// Stand-in for TextMesh Pro: a text graphic, a dropdown and an input field, holding their values
// and firing their events as the UI does when the user changes them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = "";
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        public class OptionData
        {
            public string text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        private int iValue;
        public List<OptionData> options = new List<OptionData>();
        public TMP_Text captionText;
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        public int value
        {
            get { return iValue; }
            set
            {
                if (iValue == value) return;
                iValue = value;
                RefreshShownValue();
                onValueChanged.Invoke(value);
            }
        }

        public void RefreshShownValue()
        {
            if (captionText != null && iValue >= 0 && iValue < options.Count) captionText.text = options[iValue].text;
        }
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
    }
}
