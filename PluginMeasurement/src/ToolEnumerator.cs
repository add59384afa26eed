/*
 * Keeps one instance of every concrete ITool from assemblies loaded when the class is first used,
 * keyed by ToolType, and routes creation and lookup through it; an unregistered type returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace PluginMeasurement
{
    public static class ToolEnumerator
    {
        private static Dictionary<ToolType, ITool> _tools = new Dictionary<ToolType, ITool>();
        static ToolEnumerator()
        {
            Type type = typeof(ITool);
            var types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(s => s.GetTypes()).Where(p => type.IsAssignableFrom(p));
            foreach (Type t in types)
            {
                // Interfaces and abstract classes such as BaseTool are skipped; each remaining
                // type needs a public parameterless constructor, and two tools with the same
                // ToolType make Add throw, failing the static constructor.
                if (t.IsInterface || t.IsAbstract)
                    continue;
                ITool tool = Activator.CreateInstance(t) as ITool;
                if(tool != null)
                _tools.Add(tool.ToolType, tool);
            }
        }

        public static BaseMeasurementObject Create(ToolType type, List<PointF> points)
        {
            if (_tools.ContainsKey(type))
                return _tools[type].CreateObject(points);

            return null;
        }

        public static ITool GetTool(ToolType t)
        {
            if (_tools.ContainsKey(t))
                return _tools[t];
            return null;
        }
    }
}
