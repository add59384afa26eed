/*
 * Declares the exported factory for PluginDrawing, tagged as a Drawing plugin and named "Drawing"
 * through its base constructor.
 */
using PluginInterface;
using System.Drawing.Design;
 namespace PluginDrawing
{
    [PluginExport(PluginType.Drawing)]
    public class PluginDrawingFactory : PluginFactory<PluginDrawing>
    {
        public PluginDrawingFactory():base("Drawing")
        {
        }
        
    }

}
