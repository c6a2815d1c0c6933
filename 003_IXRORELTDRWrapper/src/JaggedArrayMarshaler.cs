using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IXROREL.TDR.Wrapper
{
	/// <summary>
	/// Custom marshaler for jagged arrays (double[][] or Complex[][]). The native side gets a
	/// pointer to an array of row pointers. Each row is pinned rather than copied, so what the
	/// driver writes lands in the caller's own rows; the pins are released after the call.
	/// </summary>
	public class JaggedArrayMarshaler : ICustomMarshaler
	{
		/// <summary>
		/// The pinned rows of each row-pointer table handed out, until CleanUpNativeData.
		/// </summary>
		private readonly Dictionary<IntPtr, GCHandle[]> pinnedRows = new Dictionary<IntPtr, GCHandle[]>();

		public static ICustomMarshaler GetInstance(string cookie)
		{
			return new JaggedArrayMarshaler();
		}

		public IntPtr MarshalManagedToNative(object ManagedObj)
		{
			Array rows = (Array)ManagedObj;
			GCHandle[] handles = new GCHandle[rows.Length];
			IntPtr table = Marshal.AllocHGlobal(IntPtr.Size * rows.Length);
			for (int i = 0; i < rows.Length; i++)
			{
				handles[i] = GCHandle.Alloc(rows.GetValue(i), GCHandleType.Pinned);
				Marshal.WriteIntPtr(table, i * IntPtr.Size, handles[i].AddrOfPinnedObject());
			}
			lock (pinnedRows)
				pinnedRows[table] = handles;
			return table;
		}

		public void CleanUpNativeData(IntPtr pNativeData)
		{
			GCHandle[] handles;
			lock (pinnedRows)
			{
				handles = pinnedRows[pNativeData];
				pinnedRows.Remove(pNativeData);
			}
			foreach (GCHandle handle in handles)
				handle.Free();
			Marshal.FreeHGlobal(pNativeData);
		}

		/// <summary>
		/// The rows are written in place, so nothing comes back through this path.
		/// </summary>
		public object MarshalNativeToManaged(IntPtr pNativeData)
		{
			throw new NotSupportedException("JaggedArrayMarshaler only passes jagged arrays in.");
		}

		public void CleanUpManagedData(object ManagedObj)
		{
		}

		public int GetNativeDataSize()
		{
			return -1;
		}
	}
}
