// Stand-in for SharpSetup.Utilities, part of the installer framework that can't be had here.
using System;
using System.ComponentModel;
using System.Globalization;

namespace SharpSetup.Utilities
{
    /// <summary>Shows an enum's members by the text of their Description attribute, and reads them back from it.</summary>
    public class DescriptionAttributeEnumTypeConverter<T> : EnumConverter
    {
        public DescriptionAttributeEnumTypeConverter()
            : base(typeof(T))
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is T)
                return Description(value.ToString()) ?? value.ToString();
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            foreach (string name in Enum.GetNames(typeof(T)))
                if (value is string && Description(name) == (string)value)
                    return Enum.Parse(typeof(T), name);
            return base.ConvertFrom(context, culture, value);
        }

        static string Description(string name)
        {
            var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(typeof(T).GetField(name), typeof(DescriptionAttribute));
            return attribute == null ? null : attribute.Description;
        }
    }
}
