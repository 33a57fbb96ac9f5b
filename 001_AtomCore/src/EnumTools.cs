using System.ComponentModel;
using Atom.Core.Helpers;

namespace Atom.Core
{
    /// <summary>
    /// Reads what an enum member declares: [Description] gives its text, [DefaultValue] its value
    /// (for a column, the type of its cells).
    /// </summary>
    public static class EnumTools
    {
        public static object GetEnumValue(this IConvertible enumValue)
        {
            return ((Enum)enumValue).GetAttributeOfType<DefaultValueAttribute>()?.Value;
        }

        public static string GetEnumDescription(this IConvertible enumValue)
        {
            return ((Enum)enumValue).GetAttributeOfType<DescriptionAttribute>()?.Description ?? enumValue.ToString();
        }
    }
}
