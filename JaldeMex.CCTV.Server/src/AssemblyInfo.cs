using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled by the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("PelviVel.ServerCore")]
[assembly: AssemblyDescription("Provides basic server functions for SDK export.")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyProduct("PelviVel.ServerCore")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("5605bafd-e799-4a79-9b53-6c7db8b47891")]

[assembly: AssemblyVersion("2.6217.6714.57")]
