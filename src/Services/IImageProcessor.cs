/*
 * Image processing steps: Init returns a reference object, and Crop, Resize, Watermark, Save and
 * Finish each receive the image together with that object.
 */
namespace Elvavex.Web.Services;


public interface IImageProcessor
{
    object Init(ImageProcessing img);
    void Crop(ImageProcessing img, object refObj);
    void Resize(ImageProcessing img, object refObj);
    void Watermark(ImageProcessing img, object refObj);
    void Save(ImageProcessing img, object pRef);
    void Finish(ImageProcessing img, object refObj);
}
