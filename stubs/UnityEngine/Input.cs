// Stand-in for the Unity engine (stubs/UnityEngine): input values handed to On... handlers, action references and the UI input module.
namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        private readonly object m_Value;

        // The stand-in's own: the host builds the value that the input system would hand over.
        public InputValue(object value)
        {
            m_Value = value;
        }

        // The value as it was given; a value of another type throws InvalidCastException.
        public T Get<T>() where T : struct
        {
            if (m_Value == null)
            {
                return default(T);
            }
            return (T)m_Value;
        }
    }

    public class InputActionReference : Object
    {
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : Behaviour
    {
        [SerializeField] private InputActionReference m_LeftClick;
        [SerializeField] private InputActionReference m_MiddleClick;
        [SerializeField] private InputActionReference m_RightClick;

        public InputActionReference leftClick
        {
            get { return m_LeftClick; }
            set { m_LeftClick = value; }
        }

        public InputActionReference middleClick
        {
            get { return m_MiddleClick; }
            set { m_MiddleClick = value; }
        }

        public InputActionReference rightClick
        {
            get { return m_RightClick; }
            set { m_RightClick = value; }
        }
    }
}
