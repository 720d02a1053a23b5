/*
 * Image kinds; each name is also its folder name in the cache.
 */
namespace Echo
{
    public enum ImageType
    {
        UserUploadedImage,
        InteractableImage,
        InteractableGroupImage,
        ModelImage,
    }
}
