/*
 * Pins a managed array with a GCHandle so unsafe or native code can use it through a raw pointer,
 * and unpins it on Dispose or finalization. The Create overloads either allocate a byte array
 * sized for a count of elements plus 16 spare bytes, or wrap an existing array without alignment.
 * For the aligned case, the pointer is moved up to the next 16-byte boundary. Length reports the
 * element count passed in, not the byte size.
 */
using System;
using System.Runtime.InteropServices;

namespace ExtIO_RTLSDR_u8.RTLHW
{
    public sealed class UnsafeBuffer : IDisposable
    {
        readonly GCHandle _handle;
        unsafe void* _ptr;
        int _length;
        Array _buffer;

        unsafe UnsafeBuffer(Array buffer, int realLength, bool aligned)
        {
            _buffer = buffer;
            _handle = GCHandle.Alloc(_buffer, GCHandleType.Pinned);
            _ptr = (void*)_handle.AddrOfPinnedObject();

            if (aligned)
            {
                // Adding 15 and then clearing the low four bits rounds up to a multiple of 16. An
                // address ending in 0x09 becomes one ending in 0x10; the 16 spare bytes Create
                // reserves cover this shift.
                _ptr = (void*)((((ulong)_ptr) + 15) & ~0x0Ful);
            }

            _length = realLength;
        }

        ~UnsafeBuffer()
        {
            Dispose();
        }

        public unsafe void Dispose()
        {
            if (_handle.IsAllocated)
            {
                _handle.Free();
            }

            _buffer = null;
            _ptr = null;
            _length = 0;
            GC.SuppressFinalize(this);
        }

        public unsafe void* Address { get { return _ptr; } }
        public int Length { get { return _length; } }

        public static unsafe implicit operator void*(UnsafeBuffer unsafeBuffer)
        {
            return unsafeBuffer.Address;
        }

        public static UnsafeBuffer Create(int size)
        {
            return Create(1, size, true);
        }

        public static UnsafeBuffer Create(int length, int sizeOfElement)
        {
            return Create(length, sizeOfElement, true);
        }

        public static UnsafeBuffer Create(int length, int sizeOfElement, bool aligned)
        {
            var alignment = aligned ? 16 : 0;
            var buffer = new byte[length * sizeOfElement + alignment];
            return new UnsafeBuffer(buffer, length, aligned);
        }

        public static UnsafeBuffer Create(Array buffer)
        {
            return new UnsafeBuffer(buffer, buffer.Length, false);
        }
    }
}
