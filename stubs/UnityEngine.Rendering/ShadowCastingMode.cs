// Stand-in for Unity's UnityEngine.Rendering.ShadowCastingMode (engine stand-in, no renderer).
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }
}
