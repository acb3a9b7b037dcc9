/*
 * Sets the assembly version from the constant held in AssemblyVersionInformation.
 */
[assembly: System.Reflection.AssemblyVersion(System.AssemblyVersionInformation.Version)]

namespace System
{
	internal static class AssemblyVersionInformation
	{
		internal const string Version = "2.2.1.67";
	}
}
