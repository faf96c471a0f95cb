/*
 * Declares the six administration tabs and a default-or-custom format choice.
 */
namespace Seldavex.Lordevan.Modules.Administration.ViewModels
{
	internal enum AdministrationTabItem
	{
		Export,
		Print,
		Import,
		PatientDetails,
		AuditLogging,
		About
	}

	public enum FormatType
	{
		Default,
		Custom
	}
}
