using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("SeldeVo")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("NorbeRio s.r.l.")]
[assembly: AssemblyProduct("SeldeVo")]
[assembly: AssemblyCopyright("© NorbeRio s.r.l. All rights reserved.")]

[assembly: ComVisible(false)]
[assembly: Guid("c4822b21-60c0-4062-bf95-781d2197cbee")]

//
// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("2.20.0.0")]
[assembly: AssemblyFileVersion("2.20.0.0")]
[assembly: AssemblyInformationalVersion("Version 2.20.0.0")]
[assembly: AssemblyCulture("")]
