// Stand-in for the company library (Dendrit.Common.Utilities): enum helpers.
using System;
using System.ComponentModel;
using System.Reflection;

namespace Dendrit.Common.Utilities
{
    public static class EnumExtensions
    {
        /// <summary>The text of the member's [Description], else the member name.</summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}
