/*
 * Three int-backed modes numbered by position: Constant 0, Linear 1, Smooth 2.
 */
namespace CraftStudioCommon
{
    public enum InterpolationMode
    {
        Constant,
        Linear,
        Smooth
    }
}
