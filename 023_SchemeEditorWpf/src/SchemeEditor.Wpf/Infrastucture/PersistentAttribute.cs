namespace SchemeEditor.Infrastucture
{
    using System;

    /// <summary>
    /// Marks a view model property that is saved with the scheme: its change makes the scheme dirty.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PersistentAttribute : Attribute
    {
    }
}
