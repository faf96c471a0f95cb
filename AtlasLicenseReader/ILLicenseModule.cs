/*
 * Empty internal class with only a parameterless constructor.
 */
using Debugger = System.Diagnostics.Debugger;
using Environment = System.Environment;
using System.Diagnostics;

internal class ILLicenseModule
{
	public ILLicenseModule()
	{
	}
}
