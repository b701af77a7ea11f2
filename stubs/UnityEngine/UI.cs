// Stand-in for the Unity engine: the two UI components that the scripts use, as plain holders. Not Unity's code.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = string.Empty;
        public Color color = new Color(0, 0, 0);
    }

    public class InputField : Behaviour
    {
        string value = string.Empty;
        public Text textComponent;

        // What is set is shown in the field's text component, as typing does.
        public string text
        {
            get => value;
            set
            {
                this.value = value;
                if (textComponent) textComponent.text = value;
            }
        }
    }
}
