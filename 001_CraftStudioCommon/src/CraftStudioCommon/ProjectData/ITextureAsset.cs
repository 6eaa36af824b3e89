/*
 * Exposes a read-only Texture on any type that implements it.
 */
namespace CraftStudioCommon.ProjectData
{
	public interface ITextureAsset
	{
	    Texture Texture { get; }
	}
}
