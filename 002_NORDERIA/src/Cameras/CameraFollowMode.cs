/*
 * Names three camera follow modes: Rigid, EdgeThreshold and Smooth.
 */
namespace NORDERIA.Cameras
{
    public enum CameraFollowMode
    {
        Rigid,
        EdgeThreshold,
        Smooth
    }
}
