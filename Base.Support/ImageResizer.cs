/*
 * Keeps a size limit in bytes and an image path, both set once by the constructor and readonly
 * afterwards.
 */
namespace Base.Support
{
    public class ImageResizer
    {
        private readonly int _allowedFileSizeInByte;
        private readonly string _imagePath;

        public ImageResizer(int allowedSize, string imagePath)
        {
            _allowedFileSizeInByte = allowedSize;
            _imagePath = imagePath;
        }
    }
}
