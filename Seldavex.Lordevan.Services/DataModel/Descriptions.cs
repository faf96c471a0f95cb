/*
 * Declares a separate empty subclass of CodeTextBase for each configurable list. Each list gets
 * its own element type while sharing the same base, and none adds members of its own.
 */
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.DataModel
{
    // The entries of the configurable code/text lists (Configuration segment, pick lists).

    public class RiskFactorDescription : CodeTextBase
    {
    }

    /// <summary>
    /// Adding a new list means adding another empty subclass like these.
    /// </summary>
    public class EthnicityDescription : CodeTextBase
    {
    }

    public class EducationLevelDescription : CodeTextBase
    {
    }

    public class InsuranceDescription : CodeTextBase
    {
    }

    public class LanguageDescription : CodeTextBase
    {
    }

    public class NurseryTypeDescription : CodeTextBase
    {
    }

    public class RaceDescription : CodeTextBase
    {
    }

    public class PhysicianDescription : CodeTextBase
    {
    }

    public class VisualOralLanguageDescription : CodeTextBase
    {
    }

    public class RelationshipDescription : CodeTextBase
    {
    }
}
