// Stand-in for the FFImageLoading.Svg.Forms part of the FFImageLoading package, written from this
// app's calls: BaseView builds an SvgCachedImage (AutomationId, Aspect, Source, CacheType).
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }
}
