/// <summary>
/// Class-only marker attribute carrying two version strings as constants.
/// </summary>
[System.AttributeUsage( System.AttributeTargets.Class )]
internal class Communication_ProcessedByFody : System.Attribute
{
	internal const string FodyVersion = "6.4.0.0";
	internal const string Costura = "5.1.0";
}
