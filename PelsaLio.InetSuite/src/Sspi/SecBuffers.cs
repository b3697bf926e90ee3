/*
 * Builds the buffer descriptor that SSPI calls take, and reads back what the provider wrote into
 * it. The constructor allocates an unmanaged array of count SecBuffer entries. Set fills entries
 * and copies their bytes into memory this object allocates and records. Desc hands the array to a
 * call, and the read methods copy entries out afterwards. Dispose frees the recorded memory; a
 * buffer pointer the provider allocated is told apart by its absence from that record and is
 * released with FreeContextBuffer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PelsaLio.InetSuite.Sspi
{
	/// <summary>
	/// A native SecBuffer array and the memory of the buffers this side filled.
	/// </summary>
	internal sealed class SecBuffers : IDisposable
	{
		/// <summary>
		/// The size of one native entry: 12 bytes in a 32-bit process and 16 in a 64-bit one, from
		/// two ints and a pointer.
		/// </summary>
		private static readonly int SecBufferSize = Marshal.SizeOf(typeof(SecBuffer));

		private readonly int count;
		private readonly IntPtr array;
		/// <summary>
		/// Only pointers from AllocHGlobal in Set are kept here, so that Dispose frees them and
		/// GetProviderData does not pass them to FreeContextBuffer.
		/// </summary>
		private readonly List<IntPtr> allocated = new List<IntPtr>();

		public SecBuffers(int count)
		{
			this.count = count;
			this.array = Marshal.AllocHGlobal(count * SecBufferSize);
		}

		public void Set(int index, SecBufferType type, byte[] data)
		{
			Set(index, type, data, (data == null) ? 0 : data.Length);
		}

		public void Set(int index, SecBufferType type, byte[] data, int length)
		{
			SecBuffer buffer = new SecBuffer();
			buffer.BufferType = (int)type;
			buffer.cbBuffer = length;
			buffer.pvBuffer = IntPtr.Zero;
			// A zero length leaves pvBuffer null, as for an output buffer that the provider fills
			// or allocates itself. A length above data.Length makes Marshal.Copy throw.
			if (length > 0)
			{
				buffer.pvBuffer = Marshal.AllocHGlobal(length);
				this.allocated.Add(buffer.pvBuffer);
				Marshal.Copy(data, 0, buffer.pvBuffer, length);
			}
			// The entry holds no managed references, so there is nothing old to free (false).
			Marshal.StructureToPtr(buffer, this.Item(index), false);
		}

		private IntPtr Item(int index)
		{
			// Entry address as base plus index times entry size; in a 64-bit process, index 2 lies
			// 32 bytes past the base.
			return new IntPtr(this.array.ToInt64() + index * SecBufferSize);
		}

		private SecBuffer Get(int index)
		{
			return (SecBuffer)Marshal.PtrToStructure(this.Item(index), typeof(SecBuffer));
		}

		/// <summary>
		/// The descriptor is a copy that points at the same array, so what the provider writes into
		/// the entries shows through Get afterwards. A version of 0 is SECBUFFER_VERSION.
		/// </summary>
		public SecBufferDesc Desc
		{
			get
			{
				SecBufferDesc desc = new SecBufferDesc();
				desc.ulVersion = 0;
				desc.cBuffers = this.count;
				desc.pBuffers = this.array;
				return desc;
			}
		}

		public byte[] GetData(int index)
		{
			SecBuffer buffer = this.Get(index);
			byte[] result = new byte[buffer.cbBuffer];
			// A zero size gives an empty array; a nonzero size with a null pointer gives that many
			// zero bytes.
			if ((buffer.cbBuffer > 0) && (buffer.pvBuffer != IntPtr.Zero))
			{
				Marshal.Copy(buffer.pvBuffer, result, 0, result.Length);
			}
			return result;
		}

		/// <summary>
		/// The data of the first buffer of that type, or null.
		/// </summary>
		public byte[] Find(SecBufferType type)
		{
			for (int i = 0; i < this.count; i++)
			{
				if (this.Get(i).BufferType == (int)type)
				{
					return this.GetData(i);
				}
			}
			return null;
		}

		/// <summary>
		/// The unread tail of the input when the provider marked the buffer as extra, or null.
		/// </summary>
		public byte[] GetExtra(int index, byte[] input)
		{
			SecBuffer buffer = this.Get(index);
			// The provider reports in cbBuffer how many bytes at the end of the input it did not
			// consume; they are copied from the tail of input.
			if ((buffer.BufferType != (int)SecBufferType.SECBUFFER_EXTRA) || (buffer.cbBuffer <= 0))
			{
				return null;
			}
			byte[] result = new byte[buffer.cbBuffer];
			Buffer.BlockCopy(input, input.Length - result.Length, result, 0, result.Length);
			return result;
		}

		/// <summary>
		/// Reads a token the provider allocated, and frees it.
		/// </summary>
		public byte[] GetProviderData(int index)
		{
			// Copies the token before it is freed, because the entry still holds the pointer
			// afterwards.
			byte[] result = this.GetData(index);
			SecBuffer buffer = this.Get(index);
			if ((buffer.pvBuffer != IntPtr.Zero) && !this.allocated.Contains(buffer.pvBuffer))
			{
				TlsSspi.Call(() => TlsSspi.Api.FreeContextBuffer(buffer.pvBuffer));
			}
			return result;
		}

		public void Dispose()
		{
			foreach (IntPtr ptr in this.allocated)
			{
				Marshal.FreeHGlobal(ptr);
			}
			this.allocated.Clear();
			Marshal.FreeHGlobal(this.array);
		}
	}
}
