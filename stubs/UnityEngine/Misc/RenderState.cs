// Stand-in helper (not Unity API): puts the render part's engine-wide state back as at start (for a fresh engine).
namespace UnityEngine
{
    internal static class RenderState
    {
        internal static void Reset()
        {
            RenderTexture.active = null;
            Shader.ResetFound();
            Random.InitState(Random.ClockSeed());
            QualitySettings.ResetState();
            Cursor.lockState = CursorLockMode.None;
            Gizmos.color = Color.white;
            GUI.ResetGroups();
        }
    }
}
