/*
 * Keeps the list of Lua scripts and the running programs built from them, and drives those
 * programs from the host's image and render events. LoadScripts reads the script list and sources
 * from a given folder and from the Plugins\Scripts folder under the application's startup path. It
 * then builds a program for each enabled script whose source passes CheckScript. MoveUp, MoveDown,
 * Update and Remove edit the list and keep the programs in the same order as the list. ImageReady
 * and Render pass each event to the programs in that order, and Render first runs any callbacks
 * queued through AddEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

using PluginDrawing;
using BRARERIX.Image;
using Util;
using Rendering;
using System.Collections.Concurrent;
using NLua;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace PluginDrawing
{
    /// <summary>
    /// All state is static, so every caller shares one list of scripts and one list of programs.
    /// </summary>
    public static class LuaScriptManager
    {
        
        /// <summary>
        /// Guards only _events. AddEvent takes its write lock and Render holds it while draining,
        /// so a callback added during a drain waits until that drain ends.
        /// </summary>
        private static ReaderWriterLockSlim rwl_events = new ReaderWriterLockSlim();
        /// <summary>
        /// Callbacks queued by gadget events; Render takes them out and runs each once.
        /// </summary>
        private static List<LuaFunction> _events = new List<LuaFunction>();
        /// <summary>
        /// May be called from any thread; the callback runs once, on the thread that next calls
        /// Render.
        /// </summary>
        public static void AddEvent(LuaFunction func)
        {
            try
            {
                rwl_events.EnterWriteLock();
                _events.Add(func);
            }
            finally { rwl_events.ExitWriteLock(); }
            
        }

        /// <summary>
        /// Guards _scriptFiles, and also _items inside MoveUp, MoveDown, Remove and Update. Render
        /// takes it for reading and every other user takes it for writing, so scripts never render
        /// while the program list changes or while ImageReady runs.
        /// </summary>
        private static ReaderWriterLockSlim rwl = new ReaderWriterLockSlim();

        /// <summary>
        /// Rebuilt on every Render: it is cleared at the start, then each failing script adds its
        /// name, a newline and the exception text, so it reflects only the last frame.
        /// </summary>
        private static string _runtimeError = string.Empty;
        public static string RuntimeError { get { return _runtimeError; } set { _runtimeError = value; } }

        private static List<ScriptItem> _items;
        /// <summary>
        /// Returns a new list on each call, so callers may reorder it without touching _items; the
        /// ScriptItem objects themselves are shared.
        /// </summary>
        public static List<ScriptItem> Items { get { return _items.ToList(); } }

        /// <summary>
        /// Compiled programs for the scripts, kept in the order of _items. A script with no program
        /// here is skipped by ImageReady and Render: one that is disabled, rejected by CheckScript
        /// at load, or had a non-empty Error at Update.
        /// </summary>
        private static List<LuaProgram> _scriptFiles;

        /// <summary>
        /// Loads scripts from module dir.
        /// </summary>
        /// <param name="path"></param>
        public static void LoadScripts(string path)
        {
            // Starts empty, so a missing or unreadable scripts.xml in path leaves an empty list
            // instead of the previous one.
            _items = new List<ScriptItem>();
            
            try
            {
                _items = (List<ScriptItem>)Serialization.DeserializeFromXML(typeof(List<ScriptItem>), Path.Combine(path, "scripts.xml"));
            }
            catch { }

            try
            {
                // Entries from the startup folder's scripts.xml are merged in, and an entry whose
                // FileName already came from path is skipped. For example, path listing a.lua and
                // startup listing a.lua and b.lua gives a.lua from path plus b.lua.
                string startupPath = Path.Combine(Application.StartupPath, "Plugins\\Scripts\\scripts.xml");
                List<ScriptItem> startup = (List<ScriptItem>)Serialization.DeserializeFromXML(typeof(List<ScriptItem>), startupPath);
                foreach(var i in startup)
                {
                    if (!_items.Any(item => item.FileName == i.FileName))
                    {
                        _items.Add(i);
                    }
                }
            }
            catch { }

            if (_items != null)
            {
                foreach (var item in _items)
                {
                    // Error is cleared on every load, so an earlier failure does not keep the
                    // script out of Update.
                    item.Error = string.Empty;
                    var scriptPath = Path.Combine(path, item.FileName);
                    // Source is read first from path, then from the startup Plugins\Scripts
                    // folder. If both fail, the log names the second path with the first
                    // exception, and Source keeps whatever value it had.
                    try
                    {
                        item.Source = System.IO.File.ReadAllText(scriptPath);
                    }
                    catch (Exception e)
                    {
                        // backup in context menu script path
                        try
                        {
                            string baseP = Path.Combine(Application.StartupPath, "Plugins\\Scripts");
                            scriptPath = Path.Combine(baseP, item.FileName);
                            item.Source = System.IO.File.ReadAllText(scriptPath);
                        }
                        catch
                        {
                            Log.WriteLine("Faield to load script source: " + scriptPath);
                            Log.WriteException(e);
                        }
                    }
                }

                // CheckScript runs synchronously here, so each script is test-compiled on its own
                // thread while the write lock is held, and Render waits until all have been
                // checked.
                rwl.EnterWriteLock();
                _scriptFiles = _items.Where(script => script.Enabled  && CheckScript(script.Source, false))
                           .Select(script => new LuaProgram(script.FileName, script.Source)).ToList();
                rwl.ExitWriteLock();
            }
        }

        /// <summary>
        /// Save scripts to module dir.
        /// </summary>
        /// <param name="path"></param>
        public static void SaveScripts(string path)
        {
            // Writes the whole _items list, disabled scripts included. A failure is only logged,
            // so callers get no signal that the file was not written.
            try
            {
                Serialization.SerializeToXML(_items.GetType(), _items, Path.Combine(path, "scripts.xml"));
            } catch(Exception e)
            {
                Log.WriteLine("Faield to save script xml.");
                Log.WriteException(e);
            }
        }

        /// <summary>
        /// Test if given script is Lua valid.
        /// </summary>
        /// <param name="script"></param>
        /// <param name="async"></param>
        /// <returns></returns>
        public static bool CheckScript(string script, bool async = false)
        {
            bool ok = true;
            // The test runs on a separate thread. With async false, the caller blocks on Join
            // until ok holds the result. Any exception from Test or from disposing the api counts
            // as invalid.
            Thread t = new Thread(() =>
            {
                try
                {
                    using (var api = new BaseScriptApi())
                    {
                        api.Test(script, string.Empty);
                    }
                }
                catch { ok = false; }
            });
            t.Name = "CheckScript";
            t.Start();
            if (!async) t.Join();

            return ok;
        }

        public static void MoveUp(ScriptItem item)
        {
            try
            {
                rwl.EnterWriteLock();
                // The loop keeps the last index whose item equals the given one; -1 means not
                // found. The index > 0 check leaves both the first item and a missing item where
                // they are. For example, MoveUp(c) on [a,b,c] gives [a,c,b].
                int index_old = -1;

                for (int i = 0; i < _items.Count; i++)
                {
                    if (_items[i] == item)
                        index_old = i;
                }

                if (index_old > 0)
                {
                    _items.RemoveAt(index_old);
                    _items.Insert(index_old - 1, item);
                }

                // The programs are re-sorted after the move so ImageReady and Render follow the
                // new order; this also runs when nothing moved.
                UpdateScriptOrder();
            }
            finally { rwl.ExitWriteLock(); }
        }

        public static void CreateScript(string name)
        {
            if (_items.Any(item => item.FileName == name))
                throw new Exception("File alredy exist.");

            // A new script starts enabled with an empty source, so Update builds a program for it
            // at once.
            Update(new ScriptItem() { Enabled = true, Error = string.Empty, FileName = name, Source = string.Empty });
        }

        public static void MoveDown(ScriptItem item)
        {
            try
            {
                rwl.EnterWriteLock();
                int index_old = -1;

                for (int i = 0; i < _items.Count; i++)
                {
                    if (_items[i] == item)
                        index_old = i;
                }

                // Moves the item one place later unless it is already last; for example, b in
                // [a,b,c] gives [a,c,b].
                if (index_old < (_items.Count - 1))
                {
                    _items.RemoveAt(index_old);
                    _items.Insert(index_old + 1, item);
                }
                UpdateScriptOrder();
            }
            finally { rwl.ExitWriteLock(); }
        }

        /// <summary>
        /// Callers must hold the write lock on rwl. Rebuilds the programs in _items order by
        /// matching Name to FileName. A program with no item is dropped, and an item with no
        /// program is skipped. For example, items [a,b,c] with programs [c,a] give [a,c].
        /// </summary>
        private static void UpdateScriptOrder()
        {
            List<LuaProgram> new_files = new List<LuaProgram>();
            foreach (var newItem in _items)
            {
                var file = _scriptFiles.FirstOrDefault(s => s.Name == newItem.FileName);
                if (file != null)
                    new_files.Add(file);
            }
            _scriptFiles = new_files;
        }
        
        /// <summary>
        /// Remove a script.
        /// </summary>
        /// <param name="item">script to remove</param>
        public static void Remove(ScriptItem item)
        {
            try
            {
                rwl.EnterWriteLock();
                if (_items.Contains(item))
                {
                    _items.Remove(item);
                    // The dropped program is closed like one replaced in Update, so its save thread
                    // and windows end with it.
                    foreach (var removed in _scriptFiles.Where(script => script.Name == item.FileName)) removed.OnClose();
                    // Programs are matched by name, so every program with the item's FileName is
                    // closed and dropped.
                    _scriptFiles = _scriptFiles.Where(script => script.Name != item.FileName).ToList();
                }
            }
            finally { rwl.ExitWriteLock(); }
        }

        /// <summary>
        /// Add or update a script.
        /// </summary>
        /// <param name="item">new or changed script</param>
        public static void Update(ScriptItem item)
        {
            try
            {
                rwl.EnterWriteLock();
                var newScriptFiles = new List<LuaProgram>();
                // The running program for this script, matched by file name, or null if there is
                // none.
                LuaProgram script = _scriptFiles != null ? _scriptFiles.FirstOrDefault(program => program.Name == item.FileName) : null;

                // The program list is rebuilt only when the script is disabled, has no program
                // yet, or has a changed source. An enabled script with an unchanged source leaves
                // everything as it is, including _items.
                if(item.Enabled == false || script == null || script.Script != item.Source)
                {
                    // A new program is built only for an enabled script with no recorded error. A
                    // disabled one just loses its old program, which is closed below.
                    if (item.Enabled && item.Error == string.Empty) 
                        newScriptFiles.Add(new LuaProgram(item.FileName, item.Source));

                    newScriptFiles.AddRange(_scriptFiles.Where(sc => sc != script));
                    if (script != null) script.OnClose();

                    if (!_items.Contains(item))
                        _items.Add(item);

                    _scriptFiles = newScriptFiles.ToList();
                    // The new program was put first, so re-sorting moves it to the place its item
                    // holds in _items.
                    UpdateScriptOrder();
                }

            }
            finally { rwl.ExitWriteLock(); }
        }

        /// <summary>
        /// Shuts down lua lib for all scripts.
        /// </summary>
        public static void OnClose()
        {
            try
            {
                rwl.EnterWriteLock();
                // Every program is closed and the list is emptied, but _items stays, so Render
                // draws nothing until LoadScripts or Update builds programs again.
                foreach(var script in _scriptFiles)
                {
                    script.OnClose();
                }

                _scriptFiles.Clear();
            }
            finally { rwl.ExitWriteLock(); }
        }

        /// <summary>
        /// A broadcast event when a new image is ready to be accessed with ctx.
        /// </summary>
        /// <param name="desc">Image currently opened</param>
        public static void ImageReady(ImageDescriptor desc)
        {
            try
            {
                // The write lock keeps Render out while scripts read the image. The image data is
                // taken only when some program exists, handed to every program in turn, and
                // disposed after the last one.
                rwl.EnterWriteLock();
                if (_scriptFiles != null && _scriptFiles.Count > 0)
                {
                    using (var data = desc.GetImageData(ImageLockMode.ReadOnly, true))
                        foreach (var script in _scriptFiles)
                        {
                            script.OnImageReady(data);
                        }
                }
            }
            finally { rwl.ExitWriteLock(); }
        }

        /// <summary>
        /// Renders over layer if script is activated.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="ctx"></param>
        public static void Render(IRenderer r, PluginInterface.IPluginContext ctx)
        {
            try
            {
                // The callbacks are taken out under the lock, so one queued meanwhile waits for
                // the next frame and none is lost. Callback errors are ignored and are not added
                // to RuntimeError.
                rwl_events.EnterWriteLock();
                var copy = _events.ToList();
                _events.Clear();
                foreach(var e in copy)
                {
                    try
                    {
                        e.Call();
                    }
                    catch(Exception)
                    {
                    }
                }
            }
            finally
            {
                rwl_events.ExitWriteLock();
            }

            try
            {
                // Each frame resets the error text and sets the renderer to white, opaque, unit
                // scale, no rotation and zero origin. This happens once before the loop, so each
                // script starts from whatever state the script before it left.
                RuntimeError = string.Empty;
                r.Color = Color.White;
                r.Alpha = 1f;
                r.Scaling = new SizeF(1f, 1f);
                r.Rotation = 0f;
                r.Origin = new PointF(0f, 0f);
                // The read lock lets several Render calls run together but keeps out any writer
                // that changes the program list.
                rwl.EnterReadLock();
                if(_scriptFiles != null)
                {                
                    foreach (var script in _scriptFiles)
                    {
                        try
                        {
                            script.OnRender(r, ctx);
                        }
                        catch(Exception e)
                        {
                            // A failing script only adds to RuntimeError; the scripts after it
                            // still render.
                            RuntimeError += script.Name + "\n";
                            RuntimeError += e.ToString();
                        }
                    }
                }
            }
            finally { rwl.ExitReadLock(); }
        }
    }
}
