// Stand-in for the Unity engine's UI components. They hold their state and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour
    {
        public Texture texture;
        public Material material = new Material();
    }

    public class Image : MonoBehaviour { }

    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class InputField : MonoBehaviour
    {
        public string text = "";
    }

    public class Button : MonoBehaviour { }

    /// <summary>onValueChanged is called whenever isOn changes.</summary>
    public class Toggle : MonoBehaviour
    {
        bool value = true;
        public Action<bool> onValueChanged;

        public bool isOn {
            get { return value; }
            set {
                if (this.value == value) return;
                this.value = value;
                if (onValueChanged != null) onValueChanged(value);
            }
        }
    }

    public class Dropdown : MonoBehaviour
    {
        /// <summary>
        /// A plain field here: Unity's Dropdown.value clamps to the option range and raises
        /// onValueChanged, and this stub does neither.
        /// </summary>
        public int value;
        public List<OptionData> options = new List<OptionData>();

        public class OptionData
        {
            public string text;
        }

        public void ClearOptions() { options.Clear(); }

        public void AddOptions(List<string> texts) {
            foreach (string text in texts) options.Add(new OptionData { text = text });
        }
    }
}
