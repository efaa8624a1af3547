using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace LORREVEX.Framework.LogicDesigner
{
    /// <summary>
    /// A colour as red, green and blue, which serializes where Color doesn't. Its type converter
    /// reads a colour name such as "DimGray".
    /// </summary>
    [TypeConverter(typeof(ColorHelperConverter))]
    public class ColorHelper
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }

    public class ColorHelperConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (!(value is string)) return base.ConvertFrom(context, culture, value);
            Color color = (Color)new ColorConverter().ConvertFrom(context, culture, value);
            return new ColorHelper { R = color.R, G = color.G, B = color.B };
        }
    }
}
