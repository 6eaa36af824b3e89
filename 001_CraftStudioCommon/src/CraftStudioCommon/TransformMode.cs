/*
 * Five byte codes by position, from Position at 0 to Scale at 4.
 */
namespace CraftStudioCommon
{
    public enum TransformMode : byte
    {
        Position,
        Orientation,
        BlockSize,
        PivotOffset,
        Scale
    }
}
