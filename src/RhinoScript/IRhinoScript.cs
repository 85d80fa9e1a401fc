/*
 * Declares a COM dispatch interface whose members are called through IDispatch by their dispatch
 * IDs.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.VisualBasic;

namespace RhinoScript {
	[ComImport]
	[Guid("DC7E0867-5922-4DCB-935F-585F81484030")]
	[TypeIdentifierAttribute()]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IRhinoScript {
		[DispId(2)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object Print([MarshalAs(UnmanagedType.Struct),Optional] object vaCmd);
		
		/// <summary>
		/// Both the name argument and the result travel as COM variants.
		/// </summary>
		[DispId(636)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object GetPlugInObject([MarshalAs(UnmanagedType.Struct)] object vaName);
	
	}

}
