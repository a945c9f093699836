// Stand-in helper (not Unity API): where the render part of the Unity stand-in reports what Unity would log as an error.
namespace UnityEngine
{
    internal static class RenderLog
    {
        internal static void Error(string message)
        {
            System.Console.Error.WriteLine(message);
        }
    }
}
