using System.Reflection;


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
[assembly: AssemblyVersion("0.85.199.0")] 
#endregion

// Debugging Information
[assembly: AssemblyConfiguration("Release")] 
