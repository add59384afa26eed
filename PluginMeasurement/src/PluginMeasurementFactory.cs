/*
 * Exposes the measurement plug-in to the host through a factory class that carries the
 * PluginExport attribute and passes "Measurement" to its base constructor.
 */
using System.Linq;

using System.Windows.Forms;
using GraphicsGui;
using PluginInterface;

namespace PluginMeasurement
{
    /// <summary>
    /// The factory for the plug-in, must derive from PluginFactory.
    /// </summary>
    [PluginExport(0)]
    public class PluginMeasurementFactory : PluginFactory<PluginMeasurement>
    {
        #region Implements PluginFactory
        public PluginMeasurementFactory()
            : base("Measurement")
        {
        }
        #endregion
    }
}
