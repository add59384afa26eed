/*
 * Simple integer color triples plus the ImageType enumeration used across the library. ColorRGB
 * and ColorYUV each hold three channels. A channel can be set by name, from an int array, or
 * through an integer indexer, and ColorRGB also computes a weighted brightness. For RGB the array
 * and index order is blue at 0, green at 1 and red at 2, the same order as the byte fields of the
 * RGB32 struct, while YUV keeps Y, U and V at 0, 1 and 2.
 */
namespace BRARERIX.Image
{
    public struct ColorRGB
    {
        public ColorRGB(int r, int g, int b)
            : this()
        {
            this.R = r;
            this.G = g;
            this.B = b;
        }
        /// <summary>
        /// The array is read in blue, green, red order, so vals[0] is blue and vals[2] is red; it
        /// needs at least three elements or indexing throws IndexOutOfRangeException.
        /// </summary>
        public ColorRGB(int[] vals)
            : this()
        {
            this.R = vals[2];
            this.G = vals[1];
            this.B = vals[0];
        }

        public int R
        {
            get;
            set;
        }
        public int G
        {
            get;
            set;
        }
        public int B
        {
            get;
            set;
        }

        public enum ChannelIndex : int
        {
            R = 2,
            G = 1,
            B = 0,
            Y = 3
        }
        /// <summary>
        /// Index 3 (ChannelIndex.Y) has no case, so it reads as 0 and writes to it are dropped, as
        /// for every other out-of-range index; brightness is only available through the Y property.
        /// </summary>
        public int this[int idx]
        {
            get
            {
                switch ((ChannelIndex)idx)
                {
                    case ChannelIndex.R:
                        return this.R;
                    case ChannelIndex.G:
                        return this.G;
                    case ChannelIndex.B:
                        return this.B;
                    default:
                        return 0;
                }
            }
            set
            {
                switch ((ChannelIndex)idx)
                {
                    case ChannelIndex.R:
                        this.R = value;
                        break;
                    case ChannelIndex.G:
                        this.G = value;
                        break;
                    case ChannelIndex.B:
                        this.B = value;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// The three weights sum to 256 and the weighted sum is shifted right by 8, a divide by
        /// 256, so pure white (255, 255, 255) gives 65280 &gt;&gt; 8 = 255.
        /// </summary>
        const int r_factor = 77;
        const int g_factor = 150;
        const int b_factor = 29;

        static int calc_brightness_from_clr_avg(int r, int g, int b)
        {
            // Example: r=200, g=100, b=50 gives 15400 + 15000 + 1450 = 31850, and 31850 >> 8 =
            // 124; the result then goes through Algorithm.Clip with bounds 0 and 255.
            return Algorithm.Clip((r * r_factor + g * g_factor + b * b_factor) >> 8, 0, 255);
        }

        public int Y
        {
            get
            {
                return calc_brightness_from_clr_avg(this.R, this.G, this.B);
            }
        }
    }



    public struct ColorYUV
    {
        public ColorYUV(int y, int u, int v)
            : this()
        {
            this.Y = y;
            this.U = u;
            this.V = v;
        }
        public ColorYUV(int[] vals)
            : this()
        {
            this.Y = vals[0];
            this.U = vals[1];
            this.V = vals[2];
        }


        public int Y
        {
            get;
            set;
        }
        public int U
        {
            get;
            set;
        }
        public int V
        {
            get;
            set;
        }

        public enum ChannelIndex : int
        {
            Y = 0,
            U = 1,
            V = 2
        }
        /// <summary>
        /// Indices outside 0 to 2 read as 0 and ignore writes.
        /// </summary>
        public int this[int idx]
        {
            get
            {
                switch ((ChannelIndex)idx)
                {
                    case ChannelIndex.Y:
                        return this.Y;
                    case ChannelIndex.U:
                        return this.U;
                    case ChannelIndex.V:
                        return this.V;
                    default:
                        return 0;
                }
            }
            set
            {
                switch ((ChannelIndex)idx)
                {
                    case ChannelIndex.Y:
                        this.Y = value;
                        break;
                    case ChannelIndex.U:
                        this.U = value;
                        break;
                    case ChannelIndex.V:
                        this.V = value;
                        break;
                    default:
                        break;
                }
            }
        }
    }
    public enum ImageType : int { Undefined, RGB24, RGB32, RGB64, RGB128, YUV32, Y16, Y16F, Y800, YUV8planar, YUV16planar }
}
