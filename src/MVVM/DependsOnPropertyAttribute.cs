using System;

namespace ExtIO_RTLSDR_u8.MVVM
{
    /// <summary>
    /// Marks a property whose value is derived from another one, so that a change of that one is
    /// raised for this property too.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DependsOnPropertyAttribute : Attribute
    {
        public string PropertyName { get; private set; }

        public DependsOnPropertyAttribute(string propertyName)
        {
            this.PropertyName = propertyName;
        }
    }
}
