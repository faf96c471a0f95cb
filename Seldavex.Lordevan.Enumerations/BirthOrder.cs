/*
 * Birth order choices; NotSet is zero, the default value.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum BirthOrder
    {
        NotSet,
        Single,
        First,
        Second,
        Third
    }
}
