// Stand-in for Unity's Cursor: the lock state is kept (there is no system cursor to confine).
namespace UnityEngine
{
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        static CursorLockMode s_LockState = CursorLockMode.None;

        public static CursorLockMode lockState { get { return s_LockState; } set { s_LockState = value; } }
    }
}
