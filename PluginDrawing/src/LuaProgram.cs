/*
 * Wraps one named script as a running program. The constructor prepares and compiles it, caches
 * the Lua OnLoad, OnClose and OnRender functions and runs OnLoad. Any exception there is written
 * to the console and marks the program as failed, after which OnRender does nothing. OnRender
 * hands the modules the current context and renderer, then calls the Lua render function between
 * BeginRender and EndRender.
 */
using NLua;
using PluginInterface;
using System;
using System.Collections.Generic;
using System.IO;
using BRARERIX.Image;
namespace PluginDrawing {
    class LuaProgram : BaseScriptApi {
        public string Script { get; private set; }
        volatile bool _closing;
        private NLua.LuaFunction onLoad;
        private NLua.LuaFunction onClose;
        private NLua.LuaFunction onRender;

        public LuaProgram(string name, string script) {
            Name = name;
            // Script keeps the prepared text, including the injected getGlobals helper.
            Script = UpdateScript(script);
            try {
                Compile(Script, Name);

                // Each stays null when the script does not define that function; the calls below
                // check for this.
                onLoad = this["OnLoad"] as LuaFunction;
                onClose = this["OnClose"] as LuaFunction;
                onRender = this["OnRender"] as LuaFunction;

                OnLoad();
                
            } catch (Exception e) {
                Console.WriteLine(e.ToString());
                _hasError = true;
            }
        }

        public override void SaveState() {
            // For Name "clock" this writes clock_state.txt in the plugin directory, holding the
            // GetGlobals string.
            string fileName = System.IO.Path.Combine(PluginDrawing.PluginPath, Name + "_state.txt");
            string data = GetGlobals();
            System.IO.File.WriteAllText(fileName, data);
        }

        public override void LoadState() {
        }

        protected override List<IScriptModule> GetModules() {
            return new List<IScriptModule> {
                new LiveViewScriptModule(),
                new GuiScriptModule(),
                new GraphicsScriptModule(),
                new DeviceScriptModule()
            };
        }

        public override void OnLoad() {
            base.OnLoad();
            if (onLoad != null) {
                onLoad.Call();
            }
        }

        public override void OnClose() {
            base.OnClose();
            // Set before the Lua OnClose runs, so later OnRender calls return at once.
            _closing = true;
            if (onClose != null) {
                onClose.Call();
            }
        }

        private volatile bool _initialized = false;
        private PluginInterface.IPluginContext _ctx;
        private volatile bool _hasError;

        public void OnRender(Rendering.IRenderer r, PluginInterface.IPluginContext ctx) {
            if (_closing)
                return;
            if (_hasError)
                return;
            // Modules receive the context and renderer before BeginRender.
            UpdateContext(ctx, r);
            BeginRender();

            if (!_initialized) {
                _initialized = true;  
            } 

            if (onRender != null) {
                onRender.Call();
            }

            EndRender();
        }


    }
}
