using System.IO;
using Xunit;

namespace Tests
{
	public class UtilTests
	{
		[Fact]
		public void XmlConfigRoundTrip()
		{
			var file = Path.GetTempFileName();
		}
	}
}
