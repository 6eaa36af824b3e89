/*
 * Three int-backed alignments numbered by position, Left 0 to Right 2.
 */
namespace CraftStudioCommon
{
    public enum TextAlignment
    {
        Left,
        Center,
        Right
    }
}
