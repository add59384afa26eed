using System.Linq;
using ImageSource;
using Xunit;

// The program's parts share static state (Util.LocalizationManager.Resource is set by each part's
// code, VideoCaptureDevice keeps one factory list), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class ImageSourceTests
	{
		const string Camera = "Simulated Camera (SIM0001)";

		[Fact]
		public void DeviceListHoldsCameraAndImportImage()
		{
			var list = VideoCaptureDevice.UniqueDeviceList.ToList();
			Assert.Contains(Camera, list);
			Assert.Contains("导入图像", list);
		}
	}
}
