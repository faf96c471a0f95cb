using System;

namespace MigrationTool.Annotations
{
    /// <summary>
    /// Marks the method that raises PropertyChanged for the property whose name it is given; only
    /// read by code analysis.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
