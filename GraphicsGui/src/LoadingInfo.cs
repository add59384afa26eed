using System;
using Rendering;

namespace GraphicsGui
{
    /// <summary>
    /// A spinner centred on Location: eight dots on a circle as wide as the smaller side of Size,
    /// fading behind a bright dot that steps round every 100 ms.
    /// </summary>
    public class LoadingInfo : MyGadget
    {
        private const int Dots = 8;

        internal override void Draw(IRenderer renderer)
        {
            float radius = Math.Min(Size.Width, Size.Height) / 2f;
            float dot = radius / 4;
            int step = (Environment.TickCount & int.MaxValue) / 100 % Dots;
            for (int i = 0; i < Dots; i++)
            {
                double angle = 2 * Math.PI * i / Dots;
                renderer.Alpha = Alpha * ((i - step + Dots) % Dots + 1) / Dots;
                renderer.Color = Color;
                renderer.DrawFilledRectangle((float)Math.Cos(angle) * (radius - dot) - dot / 2, (float)Math.Sin(angle) * (radius - dot) - dot / 2, dot, dot);
            }
        }
    }
}
