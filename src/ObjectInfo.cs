/*
 * Holds one object's number, type and description in a layout for native marshalling.
 */
using System.Runtime.InteropServices;

namespace LANLETIX.DataCollection.EZConfig{
	public struct ObjectInfo{
		public int ObjNum;
		/// <summary>
		/// Type and description marshal as inline fixed character buffers of 20 and 100, not
		/// pointers.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=20)]
    public string ObjType;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=100)]
    public string ObjDesc;
	}
}
