/*
 * Holds one version constant, which the assembly attribute below also uses as the assembly
 * version.
 */
using System;

[assembly: System.Reflection.AssemblyVersion(ComponentPro.VersionInfo.Version)]

namespace ComponentPro
{
	internal sealed class VersionInfo
	{
		public const string Version="6.3.20.60129";
	}
}
