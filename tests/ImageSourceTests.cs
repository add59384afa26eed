using System.Linq;
using ImageSource;
using Xunit;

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
