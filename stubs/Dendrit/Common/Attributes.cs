// Stand-in for the company library (Dendrit.Common.Utilities.Attributes): display texts of enum
// members. A member marked [EnumDescription(key, type)] shows the text stored under key in the
// ResourceManager that the type offers as a static ResourceManager property; any other member shows
// its [Description], else its name.
using System;
using System.Reflection;
using System.Resources;

namespace Dendrit.Common.Utilities.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumDescriptionAttribute : Attribute
    {
        public EnumDescriptionAttribute(string resourceKey, Type resourceType)
        {
            ResourceKey = resourceKey;
            ResourceType = resourceType;
        }

        public string ResourceKey { get; }
        public Type ResourceType { get; }

        /// <summary>The resource text, or the key when the type offers none.</summary>
        public string GetText()
        {
            var property = ResourceType.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            return (property?.GetValue(null) as ResourceManager)?.GetString(ResourceKey) ?? ResourceKey;
        }
    }

    public static class EnumTranslator
    {
        public static string GetDisplayValue(this Enum value)
        {
            var attribute = value.GetType().GetField(value.ToString())?.GetCustomAttribute<EnumDescriptionAttribute>();
            return attribute?.GetText() ?? value.GetDescription();
        }
    }
}
