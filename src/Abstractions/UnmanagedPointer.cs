/*
 * Owns a block of unmanaged memory and frees it with the Marshal call that matches its recorded
 * allocation method. Freeing happens on Dispose, or in the finalizer if Dispose is never called.
 */
using System.Runtime.InteropServices;

namespace Ellera.FieldComponentLibrary.Abstractions.Abstractions;

internal sealed class UnmanagedPointer : IDisposable
{
    private IntPtr _pointer;
    private readonly AllocMethod _allocationMethod;

    internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
    {
        _allocationMethod = method;
        _pointer = ptr;
    }

    ~UnmanagedPointer()
    {
        Dispose(false);
    }

    private void Dispose(bool disposing)
    {
        if (_pointer != IntPtr.Zero)
        {
            switch (_allocationMethod)
            {
                case AllocMethod.HGlobal:
                    Marshal.FreeHGlobal(_pointer);
                    break;
                case AllocMethod.CoTaskMem:
                    Marshal.FreeCoTaskMem(_pointer);
                    break;
            }
            // Zeroing the handle turns any later Dispose into a no-op instead of a double free.
            _pointer = IntPtr.Zero;
        }
        // Only the explicit Dispose path suppresses finalization, because the finalizer passes
        // false.
        if (disposing)
            GC.SuppressFinalize(this);
    }

    public void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Hands out the raw handle for interop; after disposal this returns IntPtr.Zero.
    /// </summary>
    public static implicit operator IntPtr(UnmanagedPointer ptr)
    {
        return ptr._pointer;
    }
}

internal enum AllocMethod
{
    HGlobal,
    CoTaskMem
}
