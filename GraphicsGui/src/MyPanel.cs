using System.Collections.Generic;
using Rendering;

namespace GraphicsGui
{
    /// <summary>
    /// Holds gadgets, drawn in the order they were added. A panel without a parent is a root
    /// panel, drawn by MyGui.Render in ascending Layer.
    /// </summary>
    public class MyPanel : MyGadget
    {
        internal readonly List<MyGadget> Children = new List<MyGadget>();

        public int Layer { get; set; }

        public MyPanel()
        {
            MyGui.SetParent(this, null);
        }

        internal override void Draw(IRenderer renderer)
        {
            base.Draw(renderer);
            foreach (MyGadget g in MyGui.Snapshot(Children))
            {
                if (g.Visible)
                {
                    renderer.Origin = g.ClientRectangle.Location;
                    g.Draw(renderer);
                }
            }
        }
    }
}
