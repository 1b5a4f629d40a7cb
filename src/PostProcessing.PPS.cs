/*
 * Two empty filter types, carrying only PostProcessingFilter's inherited asset fields.
 */
using PostProcessing.Common;

namespace PostProcessing.PPS
{
    public class PostProcessingCorrection : PostProcessingFilter
    {
    }

    public class CameraFilterPack_3D_Common : PostProcessingFilter
    {
    }
}
