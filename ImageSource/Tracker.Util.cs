// Stand-in for the Tracker.Util library: VideoCaptureDevice.cs names it in a using line but calls
// nothing from it, so the namespace alone is enough.
namespace Tracker.Util
{
}
