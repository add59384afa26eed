using System.Runtime.InteropServices;
using Xunit;

namespace Tests
{
	/// <summary>
	/// detect_lines_y800 is called by Measurement's snap to edge; this checks the library's own
	/// contract: the four edges of a dark square, at most max_lines of them.
	/// </summary>
	public class NativeFilterImplTests
	{
		[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern unsafe void detect_lines_y800(byte* src, int width, int height, float* out_lines, int* out_count, int max_lines);

		[Fact]
		public unsafe void DetectLinesFindsTheEdgesOfASquare()
		{
			var img = new byte[60 * 40];
			for (int y = 0; y < 40; y++)
				for (int x = 0; x < 60; x++)
					img[y * 60 + x] = (byte)(x >= 10 && x < 50 && y >= 10 && y < 30 ? 20 : 220);
			var lines = new float[4 * 8];
			int count;
			fixed (byte* p = img)
			fixed (float* l = lines)
			{
				detect_lines_y800(p, 60, 40, l, &count, 8);
				Assert.Equal(4, count);
				for (int i = 0; i < count; i++)
				{
					float x1 = l[4 * i], y1 = l[4 * i + 1], x2 = l[4 * i + 2], y2 = l[4 * i + 3];
					bool horizontal = y1 == y2 && (y1 == 10 || y1 == 30) && System.Math.Abs(x2 - x1) > 30;
					bool vertical = x1 == x2 && (x1 == 10 || x1 == 50) && System.Math.Abs(y2 - y1) > 14;
					Assert.True(horizontal || vertical, string.Join(" ", x1, y1, x2, y2));
				}
				detect_lines_y800(p, 60, 40, l, &count, 2);
				Assert.Equal(2, count);
			}
		}
	}
}
