/*
 * Two int-backed project kinds by position: Game is 0, Movie 1.
 */
namespace CraftStudioCommon
{
    public enum ProjectType
    {
        Game,
        Movie
    }
}
