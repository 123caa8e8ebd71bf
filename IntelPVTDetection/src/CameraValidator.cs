/*
 * Answers video questions about camera devices by scanning each device's VideoFilters list. The
 * two max-size helpers walk one camera's filters and keep the largest width or height seen,
 * starting from zero. The list checks succeed as soon as any one camera passes the matching
 * per-camera check. A camera passes when one of its filters has exactly the required width, height
 * and AvgTimePerFrame. No state is kept between calls.
 */
using System.Collections.Generic;
using System.Linq;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Camera Validator validates various functions related to the camera device
    /// </summary>
    public class CameraValidator
    {
        /// <summary>
        /// Calculates the maximum height of a camera device based on the video filter dimensions
        /// </summary>
        /// <param name="camera"></param>
        /// <returns></returns>
        public static ulong CalculateMaxHeight(CameraDevice camera)
        {
            // Starting at zero means a camera with no filters, or only zero-height filters, yields
            // 0.
            var maxHeight = 0L;

            // Where is lazy, so the predicate reads the current maxHeight for each filter. For
            // heights 480, 720 and 600, the loop takes 480, then 720, then skips 600, and ends at
            // 720.
            foreach (var filter in camera.VideoFilters.Where(filter => filter.Height > maxHeight))
            {
                maxHeight = filter.Height;
            }

            return (ulong)maxHeight;
        }

        /// <summary>
        /// Calculates the maximum width of a camera device based on the video filter dimensions
        /// </summary>
        /// <param name="camera"></param>
        /// <returns></returns>
        public static ulong CalculateMaxWidth(CameraDevice camera)
        {
            var maxWidth = 0L;

            // Same lazy running-maximum pattern as the height scan: widths 640, 1920 and 1280 end
            // at 1920.
            foreach (var filter in camera.VideoFilters.Where(filter => filter.Width > maxWidth))
            {
                maxWidth = filter.Width;
            }

            return (ulong)maxWidth;
        }

        /// <summary>
        /// Determines whether 720p resolution is available on any camera device by iterating over all cameras
        /// </summary>
        /// <param name="cameras">cameras</param>
        /// <returns></returns>
        public static bool Is720PAvailable(List<CameraDevice> cameras)
        {
            // Stops at the first capable camera; an empty list gives false.
            return cameras.Any(Is720PCapable);
        }

        /// <summary>
        /// Determines whether 1080p resolution is available on any camera device
        /// </summary>
        /// <param name="cameras">List of CameraDevice</param>
        /// <returns></returns>
        public static bool Is1080PAvailable(List<CameraDevice> cameras)
        {
            return cameras.Any(Is1080PCapable);
        }

        /// <summary>
        /// returns whether 720p resolution is available on a camera device
        /// </summary>
        /// <param name="camera">CameraDevice</param>
        /// <returns></returns>
        public static bool Is720PCapable(CameraDevice camera)
        {
            // All three values must match exactly, so a 1280x720 filter with any other
            // AvgTimePerFrame does not count, and neither does a larger resolution.
            return camera.VideoFilters.Any(filter => (filter.Width == 1280) && (filter.Height == 720) && (filter.AvgTimePerFrame == 333333));
        }

        /// <summary>
        /// returns whether 1080p resolution is available on a camera device
        /// </summary>
        /// <param name="camera">CameraDevice</param>
        /// <returns></returns>
        public static bool Is1080PCapable(CameraDevice camera)
        {
            return camera.VideoFilters.Any(filter => (filter.Width == 1920) && (filter.Height == 1080) && (filter.AvgTimePerFrame == 333333));
        }
    }
}
