/*
 * Attribute that records a field name for a property; a property takes at most one, and subclasses
 * inherit it.
 */
namespace ElreNex
{
    using System;

    [AttributeUsage(AttributeTargets.Property, AllowMultiple=false, Inherited=true)]
    public sealed class VfpFieldAttribute : Attribute
    {
        public VfpFieldAttribute(string fieldName)
        {
            this.FieldName = fieldName;
        }

        public string FieldName { get; }
    }
}
