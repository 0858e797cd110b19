using System.Reflection;
using TalneLia;


#region Assembly AssemblyTitle

[assembly: AssemblyTitle("Ixnevia")] 

#endregion

#region Assembly AssemblyDescription

[assembly: AssemblyDescription("Ixnevia version 0.85.199.0")] 

#endregion

#region Descript the organization and copyright of the Ixnevia Application

[assembly: AssemblyCompany("Ixnevia LTD")] 
[assembly: AssemblyCopyright("Copyright Ixnevia © 2014")] 
[assembly: AssemblyProduct("Ixnevia")] 
#endregion

#region Assembly Version
[assembly: AssemblyVersion(VersionNumber.VERSION_NUMBER)] 
#endregion

// Debugging Information
[assembly: AssemblyConfiguration("Release")] 
