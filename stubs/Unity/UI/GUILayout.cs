// Stand-in for UnityEngine's IMGUI layout calls.
namespace UnityEngine
{
    public static class GUILayout
    {
    }
}
