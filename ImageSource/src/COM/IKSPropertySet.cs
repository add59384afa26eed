using System;
using System.Runtime.InteropServices;

namespace ImageSource.COM
{
    /// <summary>
    /// The kernel-streaming property set interface of a capture filter (DirectShow IKsPropertySet).
    /// The buffers are passed as any blittable object; a failing HRESULT throws.
    /// </summary>
    [ComImport, Guid("31EFAC30-515C-11d0-A9AA-00AA0061BE93"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IKSPropertySet
    {
        void Set(ref Guid guidPropSet, int dwPropID,
            [MarshalAs(UnmanagedType.AsAny)] object pInstanceData, int cbInstanceData,
            [MarshalAs(UnmanagedType.AsAny)] object pPropData, int cbPropData);

        void Get(ref Guid guidPropSet, int dwPropID,
            [MarshalAs(UnmanagedType.AsAny)] object pInstanceData, int cbInstanceData,
            [In, Out, MarshalAs(UnmanagedType.AsAny)] object pPropData, int cbPropData, out int pcbReturned);

        void QuerySupported(ref Guid guidPropSet, int dwPropID, out uint pTypeSupport);
    }
}
