using System;

namespace PluginDrawing
{
    /// <summary>
    /// Marks a public module method that BaseScriptApi registers as a Lua global of the same name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ScriptApiFunctionAttribute : Attribute
    {
    }

    /// <summary>
    /// Describes a script API function for the script author.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ScriptApiDescAttribute : Attribute
    {
        public string Text { get; set; }
    }
}
