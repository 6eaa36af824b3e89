/*
 * Explicit byte codes 0 to 9, declared out of numeric order; position does not set them.
 */
namespace CraftStudioCommon
{
    public enum ProjectEntryType : byte
    {
        Sprite = 5,
        Model = 0,
        ModelAnimation = 6,
        Map = 1,
        TileSet = 3,
        Scene = 2,
        Script = 7,
        Document = 4,
        Sound = 8,
        Font = 9
    }
}
