/*
 * Wraps a native renderer and its textures, shaders and fonts for managed callers, with interop
 * helpers for unmanaged strings, buffers and cleanup at domain unload. Renderer owns the native
 * renderer pointer from its constructor until disposal and passes it to a Module1 function on
 * nearly every call. Texture2D, Shader and ImageFont derive from GraphicsResource, which holds the
 * owning Renderer and the native resource pointer. Disposing a resource asks its Renderer to free
 * the pointer, unless that Renderer is already disposed. Public enums are cast directly to and
 * from the native ones, so their numeric values carry meaning across the boundary.
 */
namespace d
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.Serialization;
    using System.Security;
    using System.Threading;

    /// <summary>
    /// A stack of EventHandlers that run once the app domain unloads or the process exits. Stack
    /// enumeration yields the most recently pushed item first, so handlers run in reverse order of
    /// registration.
    /// </summary>
    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// One lock object guards both pushing handlers and running them, so a handler cannot be
        /// added while the stack is being walked from another thread.
        /// </summary>
        private static object @lock;
        /// <summary>
        /// The single instance, created in the static constructor; callers register through it with
        /// AddHandler.
        /// </summary>
        internal static ModuleUninitializer _ModuleUninitializer;

        /// <summary>
        /// Monitor.Enter with a ref flag sets lockTaken only once the lock is held, so the finally
        /// block releases only a lock this call owns. PrepareDelegate prepares the handler ahead of
        /// time so it can run during unload.
        /// </summary>
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            // Marks the following try/finally as a constrained execution region, so its finally
            // block is prepared before the try body starts.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        /// <summary>
        /// The same delegate is subscribed to both DomainUnload and ProcessExit, so whichever event
        /// is raised runs the registered handlers.
        /// </summary>
        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler handler = new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        /// <summary>
        /// Invokes every stored handler with the event's source and arguments while holding the
        /// lock, top of stack first. If a handler throws, the handlers still below it are skipped,
        /// but both finally blocks still run and the lock is released. A handler that calls
        /// AddHandler on the same thread re-enters the lock and changes the stack mid-walk, which
        /// makes MoveNext throw.
        /// </summary>
        [SecurityCritical, PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            IEnumerator enumerator;
            IDisposable disposable;
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                enumerator = this.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        ((EventHandler)enumerator.Current).Invoke(source, arguments);
                    }
                }
                finally
                {
                    disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        /// <summary>
        /// The lock is created before the instance because the private constructor subscribes to
        /// events that use it.
        /// </summary>
        [SecurityCritical]
        static ModuleUninitializer()
        {
            @lock = new object();
            ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
        }
    }

    /// <summary>
    /// Serializable exception with no message of its own. The protected constructor supports
    /// runtime deserialization.
    /// </summary>
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public OpenMPWithMultipleAppdomainsException()
        {
        }
    }
}
namespace msclr.interop
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    internal class context_node_base
    {
        public context_node_base()
        {
        }

        /// <summary>
        /// A static, mutable flag shared by every subclass. It starts true.
        /// </summary>
        public static bool _Needs_Context = true;
    }

    /// <summary>
    /// Collects objects in _clean_up_list and, on Dispose, disposes each entry that implements
    /// IDisposable, from first to last. Other entries are skipped.
    /// </summary>
    internal class marshal_context : IDisposable
    {
        /// <summary>
        /// Created empty in the constructor and never replaced, so safe_release always has a list
        /// to walk. An empty list disposes nothing.
        /// </summary>
        internal readonly LinkedList<object> _clean_up_list;

        /// <summary>
        /// The MoveNext check before the do/while visits the same items as a foreach would, and
        /// does nothing for an empty list.
        /// </summary>
        private void safe_release()
        {
            IDisposable disposable;
            LinkedList<object>.Enumerator enumerator = this._clean_up_list.GetEnumerator();
            if (enumerator.MoveNext())
            {
                do
                {
                    disposable = enumerator.Current as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                while (enumerator.MoveNext());
            }
        }

        /// <summary>
        /// Only the disposing path releases anything. A false argument leaves the list untouched.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.safe_release();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public marshal_context()
        {
            this._clean_up_list = new LinkedList<object>();
        }
    }

    /// <summary>
    /// Owns a native sbyte buffer. Dispose passes _ptr to Module1._delete_array on both the
    /// disposing and non-disposing paths.
    /// </summary>
    internal class NativeHandle : context_node_base, IDisposable
    {
        private unsafe sbyte* _ptr;

        private unsafe void safe_release()
        {
            Module1._delete_array(this._ptr);
        }

        [HandleProcessCorruptedStateExceptions]
        private unsafe void unsafe_release()
        {
            Module1._delete_array(this._ptr);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Module1._delete_array(this._ptr);
            }
            else
            {
                this.unsafe_release();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Copies a managed string into unmanaged UTF-16 memory and writes that memory's address into
    /// the caller's char pointer. The pointer stays usable only until this object is disposed.
    /// </summary>
    internal class MarshaledString : context_node_base, IDisposable
    {
        private IntPtr _ip;

        /// <summary>
        /// Marshal.StringToHGlobalUni returns IntPtr.Zero for a null string, so the caller's
        /// pointer is then set to null, and unsafe_release later skips the free.
        /// </summary>
        public unsafe MarshaledString(char** _to_object, string _from_object)
        {
            this._ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (char*)this._ip.ToPointer();
        }

        private void safe_release()
        {
            this.unsafe_release();
        }

        /// <summary>
        /// The zero check covers a null source string, for which no memory was allocated.
        /// </summary>
        private void unsafe_release()
        {
            if (this._ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this._ip);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.safe_release();
            }
            else
            {
                this.unsafe_release();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
namespace std
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// An opaque 0x18-byte native value type that managed code only handles through pointers.
    /// CopyConstruct and Destruct call into Module1 for the actual work.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=0x18), NativeCppClass, UnsafeValueType]
    internal struct NativeContainer
    {
        /// <summary>
        /// The ints at byte offsets 0x10 and 20 of the destination are zeroed before Tidy runs, so
        /// Tidy reads set values instead of whatever the memory held. Assign then copies from
        /// source, starting at 0 with uint.MaxValue as its last argument.
        /// </summary>
        [SpecialName]
        public static unsafe void CopyConstruct(NativeContainer* destination, NativeContainer* source)
        {
            *((int*)(((sbyte*)destination) + 0x10)) = 0;
            *((int*)(((sbyte*)destination) + 20)) = 0;
            Module1.Tidy(destination, false, 0u);
            Module1.Assign(destination, source, 0u, uint.MaxValue);
        }

        /// <summary>
        /// Calls Tidy with true, where CopyConstruct passes false.
        /// </summary>
        [SpecialName]
        public static unsafe void Destruct(NativeContainer* container)
        {
            Module1.Tidy(container, true, 0u);
        }
    }
}
namespace BRARERIX.Graphics
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using calberio;

    /// <summary>
    /// Base for every native-backed resource: it pairs the native pointer with the Renderer that
    /// created it. Subclasses cast the same pointer to their own native type. Disposing hands this
    /// object back to Renderer.FreeResource, which reads the pointer through getResource.
    /// </summary>
    public class GraphicsResource : IDisposable
    {
        private Renderer _renderer;
        private unsafe calberio.GraphicsResource* _resource;

        private void safe_release()
        {
            this.unsafe_release();
        }

        /// <summary>
        /// Once the Renderer is disposed, its native renderer has been deleted. Freeing a resource
        /// through it at that point is skipped rather than passing a deleted pointer.
        /// </summary>
        private void unsafe_release()
        {
            if (!this._renderer.IsDisposed())
            {
                this._renderer.FreeResource(this);
            }
        }

        /// <summary>
        /// Internal, so resources are created only inside this assembly, by Renderer factory
        /// methods and subclass constructors.
        /// </summary>
        internal unsafe GraphicsResource(Renderer renderer, calberio.GraphicsResource* resource)
        {
            this._renderer = renderer;
            this._resource = resource;
        }

        internal unsafe calberio.GraphicsResource* getResource()
        {
            return this._resource;
        }

        /// <summary>
        /// Both branches call unsafe_release, so disposing and non-disposing paths release the
        /// resource the same way.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.unsafe_release();
            }
            else
            {
                this.unsafe_release();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Renderer.SetBlend casts this enum straight to the native blend mode, so each value must
    /// equal its native counterpart.
    /// </summary>
    public enum BlendMode
    {
        MASKBLEND = 1,
        SOLIDBLEND = 2,
        ALPHABLEND = 3,
        LIGHTBLEND = 4,
        SHADEBLEND = 5
    }

    /// <summary>
    /// Cast straight to the native filter mode in SetFilter, so each value must equal its native
    /// counterpart.
    /// </summary>
    public enum FilterMode
    {
        NONE = 1,
        POINT = 2,
        LINEAR = 3
    }

    /// <summary>
    /// Cast to the native pixel format when a texture is created, and back again in
    /// Texture2D.Format, so the values must match the native ones in both directions.
    /// </summary>
    public enum PixelFormat
    {
        RGB32 = 1,
        PY800 = 2,
        PY16 = 3
    }

    /// <summary>
    /// Cast to int for native texture creation and back in Texture2D.Flags. DEFAULT is 3, which
    /// numerically equals RENDERTARGET combined with DYNAMIC, and the enum has no Flags attribute.
    /// </summary>
    public enum TextureFlags
    {
        RENDERTARGET = 1,
        DYNAMIC = 2,
        DEFAULT = 3
    }

    public partial class ImageFont : GraphicsResource
    {
        /// <summary>
        /// The native font, returned by getInternal and passed to the native renderer by
        /// Renderer.SetFont.
        /// </summary>
        private unsafe calberio.ImageFont* _font;
        private string _fontfamily;
        private FontStyle _style;
        private int _height;
        private float _size;

        public virtual FontStyle Style
        {
            get
            {
                return this._style;
            }
        }

        public virtual string FontFamily
        {
            get
            {
                return this._fontfamily;
            }
        }

        public virtual float Size
        {
            get
            {
                return this._size;
            }
        }

        internal unsafe calberio.ImageFont* getInternal()
        {
            return this._font;
        }
    }

    public partial class Renderer : IDisposable
    {
        /// <summary>
        /// Allocated and constructed in the constructor. It is null if the allocation returned
        /// null, and is deleted in unsafe_release.
        /// </summary>
        private unsafe calberio.Renderer* _renderer;
        /// <summary>
        /// Set before the native teardown, so any later call to unsafe_release returns at once.
        /// Resources read it through IsDisposed before asking this renderer to free them.
        /// </summary>
        private bool _isDisposed;

        private unsafe void safe_release()
        {
            this.unsafe_release();
        }

        /// <summary>
        /// Order matters here. The flag is set first, then stopApp runs on the renderer, and only
        /// afterwards is the native object destroyed and deleted.
        /// </summary>
        private unsafe void unsafe_release()
        {
            if (!this._isDisposed)
            {
                this._isDisposed = true;
                Module1.stopApp(this._renderer);
                calberio.Renderer* nativeRenderer = this._renderer;
                if (nativeRenderer != null)
                {
                    Module1.destroy(nativeRenderer);
                    Module1.@delete(nativeRenderer);
                }
            }
        }

        internal unsafe calberio.Renderer* getInternal()
        {
            return this._renderer;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.unsafe_release();
            }
            else
            {
                this.unsafe_release();
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsDisposed()
        {
            return this._isDisposed;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Allocates a raw native block of 0x54 bytes and constructs the renderer in it. If
        /// ConstructRenderer throws, constructed stays false and the finally block frees the raw
        /// block. A null allocation leaves _renderer null without throwing.
        /// </summary>
        public unsafe Renderer()
        {
            calberio.Renderer* nativeRenderer = (calberio.Renderer*) Module1.@new(0x54u);
            bool constructed = false;
            try
            {
                if (nativeRenderer != null)
                {
                    this._renderer = Module1.ConstructRenderer(nativeRenderer);
                }
                else
                {
                    this._renderer = null;
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    Module1.@delete(nativeRenderer);
                }
            }
        }

        /// <summary>
        /// The window handle is passed as an HWND. Any negative native result becomes an exception,
        /// while zero or positive counts as success.
        /// </summary>
        public unsafe void Init(IntPtr window)
        {
            if (Module1.init(this._renderer, (HWND__*)window.ToPointer(), false) < 0)
            {
                throw new Exception("Failed to init Renderer.");
            }
        }

        public unsafe void NotifyResize(int width, int height)
        {
            Module1.NotifyResize(this._renderer, width, height);
        }

        /// <summary>
        /// Called by GraphicsResource when it is released; forwards the resource's native pointer
        /// to the native renderer.
        /// </summary>
        public unsafe void FreeResource(GraphicsResource resource)
        {
            Module1.FreeResource(this._renderer, resource.getResource());
        }

        /// <summary>
        /// Builds a Shader bound to this renderer from the named file.
        /// </summary>
        public Shader LoadShader(string filename)
        {
            return new Shader(this, filename);
        }

        /// <summary>
        /// A null shader passes a null native pointer instead of throwing.
        /// </summary>
        public unsafe void SetShader(Shader shader)
        {
            if (shader != null)
            {
                Module1.SetShader(this._renderer, shader.getInternal());
            }
            else
            {
                Module1.SetShader(this._renderer, null);
            }
        }

        /// <summary>
        /// Bitmap(Type, string) reads an embedded resource from the assembly of the given type. Any
        /// failure there is rethrown as a plain exception, and the original exception is not kept.
        /// </summary>
        public Texture2D LoadTexture(Type type, string filename)
        {
            Bitmap bmp = null;
            try
            {
                bmp = new Bitmap(type, filename);
            }
            catch (Exception)
            {
                throw new Exception("failed to load image.");
            }
            // 8bpp indexed images become PY800 textures and all others RGB32; formats that
            // UpdateContent rejects throw only after the texture has been created. The texture
            // keeps its own copy of the pixels.
            Texture2D texture = new Texture2D(this, bmp.Width, bmp.Height, (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed) ? BRARERIX.Graphics.PixelFormat.PY800 : BRARERIX.Graphics.PixelFormat.RGB32, TextureFlags.DEFAULT);
            texture.UpdateContent(bmp);
            bmp.Dispose();
            return texture;
        }

        public Texture2D LoadTexture(string filename)
        {
            // Image.FromFile keeps the file open while the bitmap exists; the bitmap goes once the
            // texture holds its own copy of the pixels.
            Bitmap bmp = (Bitmap)Image.FromFile(filename);
            Texture2D texture = new Texture2D(this, bmp.Width, bmp.Height, (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed) ? BRARERIX.Graphics.PixelFormat.PY800 : BRARERIX.Graphics.PixelFormat.RGB32, TextureFlags.DEFAULT);
            texture.UpdateContent(bmp);
            bmp.Dispose();
            return texture;
        }

        /// <summary>
        /// The format and flags pass through unchanged to the Texture2D constructor and from there
        /// to native texture creation.
        /// </summary>
        public Texture2D CreateTexture(int width, int height, BRARERIX.Graphics.PixelFormat format, TextureFlags flags)
        {
            return new Texture2D(this, width, height, format, flags);
        }

        /// <summary>
        /// The drawing methods forward the native renderer pointer and their arguments unchanged.
        /// The RectangleF overloads split the rectangle into X, Y, Width and Height.
        /// </summary>
        public unsafe void DrawRectangle(RectangleF r)
        {
            Module1.DrawRectangle(this._renderer, r.X, r.Y, r.Width, r.Height);
        }

        public unsafe void DrawRectangle(float x, float y, float width, float height)
        {
            Module1.DrawRectangle(this._renderer, x, y, width, height);
        }

        public unsafe void DrawFilledRectangle(RectangleF r)
        {
            Module1.DrawFilledRectangle(this._renderer, r.X, r.Y, r.Width, r.Height);
        }

        public unsafe void DrawFilledRectangle(float x, float y, float width, float height)
        {
            Module1.DrawFilledRectangle(this._renderer, x, y, width, height);
        }

        /// <summary>
        /// The PointF overload unpacks both points into the same four floats as the other overload.
        /// </summary>
        public unsafe void DrawLine(PointF p0, PointF p1)
        {
            Module1.DrawLine(this._renderer, p0.X, p0.Y, p1.X, p1.Y);
        }

        public unsafe void DrawLine(float x0, float y0, float x1, float y1)
        {
            Module1.DrawLine(this._renderer, x0, y0, x1, y1);
        }

        public unsafe void DrawOval(float x, float y, float w, float h)
        {
            Module1.DrawOval(this._renderer, x, y, w, h);
        }

        /// <summary>
        /// The DrawTexture overloads differ only in which of source rectangle, scale and angle they
        /// pass. A null texture throws NullReferenceException at tex.getInternal().
        /// </summary>
        public unsafe void DrawTexture(Texture2D tex, float x, float y, int srcX, int srcY, int srcWidth, int srcHeight, float sx, float sy, float angle)
        {
            Module1.DrawTexture(this._renderer, tex.getInternal(), x, y, srcX, srcY, srcWidth, srcHeight, sx, sy, angle);
        }

        public unsafe void DrawTexture(Texture2D tex, float x, float y, int srcX, int srcY, int srcWidth, int srcHeight)
        {
            Module1.DrawTexture(this._renderer, tex.getInternal(), x, y, srcX, srcY, srcWidth, srcHeight);
        }

        public unsafe void DrawTexture(Texture2D tex, float x, float y, float sx, float sy, float angle)
        {
            Module1.DrawTexture(this._renderer, tex.getInternal(), x, y, sx, sy, angle);
        }

        public unsafe void DrawTexture(Texture2D tex, float x, float y)
        {
            Module1.DrawTexture(this._renderer, tex.getInternal(), x, y);
        }

        /// <summary>
        /// A null target passes a null native texture. A native result of 0 or more returns true
        /// and a negative one returns false; for example, 0 gives true and -1 gives false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetTarget(Texture2D target)
        {
            int success;
            calberio.Texture* tex = (target == null) ? null : target.getInternal();
            if (Module1.SetTarget(this._renderer, tex) >= 0)
            {
                success = 1;
            }
            else
            {
                success = 0;
            }
            return success != 0;
        }

        /// <summary>
        /// A null font throws NullReferenceException at font.getInternal().
        /// </summary>
        public unsafe void SetFont(ImageFont font)
        {
            Module1.SetFont(this._renderer, font.getInternal());
        }

        /// <summary>
        /// A negative native result throws an exception with no message.
        /// </summary>
        public unsafe void Flip()
        {
            if (Module1.Flip(this._renderer) < 0)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Passes the Color's R, G and B bytes (each 0 to 255) without scaling, so Cls(Color.Red)
        /// hands over 255, 0, 0.
        /// </summary>
        public unsafe void Cls(Color color)
        {
            Module1.Cls(this._renderer, color.R, color.G, color.B);
        }

        /// <summary>
        /// Passes the three floats to the native call exactly as given.
        /// </summary>
        public unsafe void Cls(float r, float g, float b)
        {
            Module1.Cls(this._renderer, r, g, b);
        }

        /// <summary>
        /// Returns true when the native reset returns 0 or more.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Reset()
        {
            int success;
            if (Module1.Reset(this._renderer) >= 0)
            {
                success = 1;
            }
            else
            {
                success = 0;
            }
            return success != 0;
        }

        /// <summary>
        /// Forwards the six values unchanged; Transform below passes the same six arguments to a
        /// different native call.
        /// </summary>
        public unsafe void SetMatrix(float ix, float iy, float jx, float jy, float tx, float ty)
        {
            Module1.SetMatrix(this._renderer, ix, iy, jx, jy, tx, ty);
        }

        public unsafe void Transform(float ix, float iy, float jx, float jy, float tx, float ty)
        {
            Module1.Transform(this._renderer, ix, iy, jx, jy, tx, ty);
        }

        public unsafe void Translate(float x, float y)
        {
            Module1.Translate(this._renderer, x, y);
        }

        public unsafe void Scale(float x, float y)
        {
            Module1.Scale(this._renderer, x, y);
        }

        public unsafe void Rotate(float angle)
        {
            Module1.Rotate(this._renderer, angle);
        }

        /// <summary>
        /// PushMatrix and PopMatrix forward directly to the native renderer, so any pairing rule is
        /// enforced there.
        /// </summary>
        public unsafe void PushMatrix()
        {
            Module1.PushMatrix(this._renderer);
        }

        public unsafe void PopMatrix()
        {
            Module1.PopMatrix(this._renderer);
        }

        /// <summary>
        /// Returns true when the native check returns 0 or more, and false when it is negative.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool DeviceValid()
        {
            int success;
            if (Module1.DeviceValid(this._renderer) >= 0)
            {
                success = 1;
            }
            else
            {
                success = 0;
            }
            return success != 0;
        }

        public unsafe void SetBlend(BlendMode blend)
        {
            Module1.SetBlend(this._renderer, (calberio.BlendMode) blend);
        }

        public unsafe void SetFilter(FilterMode filter)
        {
            Module1.SetFilter(this._renderer, (calberio.FilterMode) filter);
        }

        public unsafe void SetViewport(int x, int y, int width, int height)
        {
            Module1.SetViewport(this._renderer, x, y, width, height);
        }

        /// <summary>
        /// Like Cls(Color), passes the unscaled 0 to 255 byte components.
        /// </summary>
        public unsafe void SetColor(Color color)
        {
            Module1.SetColor(this._renderer, color.R, color.G, color.B);
        }

        public unsafe void SetColor(float r, float g, float b)
        {
            Module1.SetColor(this._renderer, r, g, b);
        }

        public unsafe void SetAlpha(float alpha)
        {
            Module1.SetAlpha(this._renderer, alpha);
        }

        /// <summary>
        /// Writes the float straight into the native renderer object at byte offset 0x44, with no
        /// native call and no validation. A null _renderer makes this write fault.
        /// </summary>
        public unsafe void SetLineWidth(float width)
        {
            *((float*)(((sbyte*)this._renderer) + 0x44)) = width;
        }

        /// <summary>
        /// Reads an int straight from the native renderer object at byte offset 0x4c.
        /// </summary>
        public unsafe int GetGraphicsWidth()
        {
            return *((int*)(((sbyte*)this._renderer) + 0x4c));
        }

        /// <summary>
        /// Reads the int at byte offset 80 (0x50), the four bytes right after the one
        /// GetGraphicsWidth reads.
        /// </summary>
        public unsafe int GetGraphicsHeight()
        {
            return *((int*)(((sbyte*)this._renderer) + 80));
        }
    }

    public partial class Shader : GraphicsResource
    {
        /// <summary>
        /// The native shader, returned by getInternal and passed to the native renderer by
        /// Renderer.SetShader.
        /// </summary>
        private unsafe calberio.Shader* _shader;

        internal unsafe calberio.Shader* getInternal()
        {
            return this._shader;
        }
    }

    /// <summary>
    /// A texture whose native pointer is the same one GraphicsResource stores, cast to the native
    /// texture type. It is created only through Renderer.
    /// </summary>
    public class Texture2D : GraphicsResource
    {
        private unsafe calberio.Texture* _texture;

        /// <summary>
        /// Accepts only 8bpp indexed, 32bpp ARGB or 32bpp RGB bitmaps, and any other format throws
        /// before the bitmap is locked. The whole bitmap is locked read-only in its own format, and
        /// its Scan0 and Stride go to the native copy as they are. For a 640x480 32bpp bitmap that
        /// stride is 2560 bytes, and the format sent is RGB32.
        /// </summary>
        public unsafe void UpdateContent(Bitmap bmp)
        {
            if (((bmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed) && (bmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb)) && (bmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppRgb))
            {
                throw new Exception("Invalid Pixelformat.");
            }
            calberio.PixelFormat format;
            int width = bmp.Width;
            int height = bmp.Height;
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, bmp.PixelFormat);
            if (bmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                format = calberio.PixelFormat.RGB32;
            }
            else
            {
                format = calberio.PixelFormat.PY800;
            }
            Module1.UpdateContent(this._texture, (byte*)data.Scan0.ToPointer(), width, height, format, data.Stride, true);
            bmp.UnlockBits(data);
        }

        /// <summary>
        /// The pixel format comes from the texture itself, so the caller must supply data already
        /// in that layout. The data must stay valid for the length of the call, with stride as its
        /// row pitch.
        /// </summary>
        public unsafe void UpdateContent(IntPtr data, int width, int height, int stride)
        {
            Module1.UpdateContent(this._texture, (byte*)data.ToPointer(), width, height, Module1.getFormat(this._texture), stride, true);
        }

        /// <summary>
        /// After the format checks pass, the whole bitmap is locked write-only and the native copy
        /// fills it through Scan0 and Stride. The native result is returned after the bits are
        /// unlocked.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetData(Bitmap bmp)
        {
            // An 8bpp indexed bitmap needs a PY800 texture. Any other bitmap has to be 32bpp ARGB
            // or RGB and the texture RGB32.
            if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                calberio.PixelFormat format = Module1.getFormat(this._texture);
                if (format != calberio.PixelFormat.PY800)
                {
                    throw new Exception("Pixelformats does not match.");
                }
            }
            else
            {
                calberio.PixelFormat format = Module1.getFormat(this._texture);
                if (((bmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb) && (bmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppRgb)) || (format != calberio.PixelFormat.RGB32))
                {
                    throw new Exception("Pixelformats does not match.");
                }
            }
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, bmp.PixelFormat);
            bool copied = Module1.GetData(this._texture, data.Scan0.ToPointer(), data.Stride);
            bmp.UnlockBits(data);
            return copied;
        }

        /// <summary>
        /// Width and height are read from the native texture on each call.
        /// </summary>
        public unsafe Size Size
        {
            get
            {
                return new Size(Module1.getWidth(this._texture), Module1.getHeight(this._texture));
            }
        }

        /// <summary>
        /// Casts the native format back to the public enum, which works because the two share
        /// numeric values.
        /// </summary>
        public unsafe BRARERIX.Graphics.PixelFormat Format
        {
            get
            {
                return (BRARERIX.Graphics.PixelFormat) Module1.getFormat(this._texture);
            }
        }

        public unsafe TextureFlags Flags
        {
            get
            {
                return (TextureFlags) Module1.getFlags(this._texture);
            }
        }

        /// <summary>
        /// Reads and writes the native texture's handle point; the setter passes X and Y
        /// separately.
        /// </summary>
        public unsafe PointF Handle
        {
            get
            {
                return new PointF(Module1.getHandleX(this._texture), Module1.getHandleY(this._texture));
            }
            set
            {
                Module1.setHandle(this._texture, value.X, value.Y);
            }
        }

        /// <summary>
        /// The base constructor call creates the native texture before this body runs. If storing
        /// the cast pointer failed, base.Dispose(true) hands the texture back to the renderer to be
        /// freed.
        /// </summary>
        internal unsafe Texture2D(Renderer renderer, int width, int height, BRARERIX.Graphics.PixelFormat format, TextureFlags flags) : base(renderer, (calberio.GraphicsResource*) Module1.CreateTexture(renderer.getInternal(), width, height, (calberio.PixelFormat) format, (int) flags))
        {
            bool constructed = false;
            try
            {
                this._texture = (calberio.Texture*) base.getResource();
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    base.Dispose(true);
                }
            }
        }

        internal unsafe calberio.Texture* getInternal()
        {
            return this._texture;
        }
    }
}
