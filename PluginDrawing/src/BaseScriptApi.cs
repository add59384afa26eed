/*
 * Hosts a Lua state for one script and exposes its C# script modules to it. The constructor
 * registers SaveState, LoadState and every function each module lists. UpdateScript prepends a
 * getGlobals helper and lets each module rewrite the source; Compile runs the result and reads the
 * helper back, and the helper's comma-separated dump of _G feeds GetGlobals and GetFunctions.
 * Render, image, context and lifecycle calls are passed on to the modules in list order.
 */
using NLua;
using PluginInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BRARERIX.Image;

namespace PluginDrawing {
    class BaseScriptApi : Lua {
        Random rand = new Random();
        List<IScriptModule> Modules = new List<IScriptModule>();
        bool _renderIsValid;

        /// <summary>
        /// Called from the base constructor, so an override in a derived class supplies the module
        /// list before the derived constructor body runs.
        /// </summary>
        protected virtual List<IScriptModule> GetModules() {
            return new List<IScriptModule> {
                new BaseLiveViewScriptModule(),
                new BaseGuiScriptModule(),
                new BaseGraphicsScriptModule(),
                new BaseDeviceScriptModule(),
            };
        }

        public string Name {
            get;
            set;
        }

        public BaseScriptApi() {
            // The method lookup runs on the runtime type, so Lua reaches a derived class's
            // override.
            this.RegisterFunction("SaveState", this, this.GetType().GetMethod("SaveState"));
            this.RegisterFunction("LoadState", this, this.GetType().GetMethod("LoadState"));

            // Replaces the list from the field initializer. Each module's Functions entries become
            // Lua globals named by the key and bound to that module instance.
            Modules = GetModules();
            foreach (var module in Modules) {
                var methods = module.Functions;
                foreach (var kv in methods) {
                    this.RegisterFunction(kv.Key, module, kv.Value);
                }
            }
        }

        public virtual string UpdateScript(string script) {
            // The injected getGlobals adds one entry ",name:type=value," per global in _G; a
            // global count = 3 gives ",count:number=3,". Modules then rewrite the script in list
            // order, each seeing the previous one's output.
            script = @"function getGlobals()
                            local str = """"
                            for n,v in pairs(_G) do
                                str = str .. "","".. tostring(n) .. "":"".. type(v) ..""="" .. tostring(v) .. "",""
                            end
                            return str
                        end
                        " + script;
            foreach (var module in Modules) {
                script = module.UpdateScript(script);
            }
            return script;
        }

        public string Compile(string Script, string filename) {
            // Load the Lua program and compile it
            this.DoString(Script, filename);
            // The helper exists only if the script went through UpdateScript; otherwise getGlobals
            // stays null and the Call in GetFunctions fails.
            getGlobals = this["getGlobals"] as NLua.LuaFunction;
            return GetFunctions();
        }

        public string GetGlobals() {
            // Splitting leaves empty pieces between doubled commas, which the length test drops.
            // Entries whose text contains userdata, function or table are also dropped, so
            // "count:number=3" survives.
            string str = (getGlobals.Call()).First() as string;
            string[] items = str.Split(',');
            List<string> funcItems = items.Where(str2 => str2.Length > 1 && !str2.Contains("userdata") && !str2.Contains("function") && !str2.Contains("table")).ToList();
            return string.Join(",", funcItems);
        }

        public string GetFunctions() {
            string str = (getGlobals.Call()).First() as string;
            string[] items = str.Split(',');
            // Keeps entries containing "function" and takes the text before the first colon, so a
            // Lua OnRender function yields "OnRender".
            List<string> funcItems = items.Where(str2 => str2.Length > 1 && str2.Contains("function"))
                .Select(s => s.Split(':')[0]).ToList();
            return string.Join(" ", funcItems);
        }

        public virtual void SaveState() {
        }

        public virtual void LoadState() {
        }

        protected void BeginRender() {
            foreach (var m in Modules) {
                m.BeginRender();
            }
        }

        protected void EndRender() {
            foreach (var m in Modules) {
                m.EndRender();
            }
        }


        public void OnImageReady(ImageData data) {
            foreach (var m in Modules) {
                m.UpdateImageData(data);
            }
        }

        protected void UpdateContext(PluginInterface.IPluginContext ctx, Rendering.IRenderer r) {
            foreach (var m in Modules) {
                m.UpdateContext(ctx, r);
            }
        }

        /// <summary>
        /// Compiles into this same Lua state, then calls whichever of OnLoad, OnClose and OnRender
        /// the script defines, once each in that order, between BeginRender and EndRender.
        /// </summary>
        public string Test(string script, string filename) {
            BeginRender();
            script = UpdateScript(script);
            string result = Compile(script, filename);
            LuaFunction OnLoad = this["OnLoad"] as LuaFunction;
            LuaFunction OnClose = this["OnClose"] as LuaFunction;
            LuaFunction OnRender = this["OnRender"] as LuaFunction;
            if (OnLoad != null) {
                OnLoad.Call();
            }
            if (OnClose != null) {
                OnClose.Call();
            }
            if (OnRender != null) {
                OnRender.Call();
            }
            EndRender();
            return result;
        }

        public virtual void OnClose() {
            foreach (var m in Modules) {
                m.OnClose();
            }
        }

        public virtual void OnLoad() {
            foreach (var m in Modules) {
                m.OnLoad();
            }
        }


        private NLua.LuaFunction getGlobals;

    }
}
