// Stand-in for SharpSetup.Prerequisites.Base, the library of the SharpSetup installer that
// hosts prerequisite plug-ins. No package registry serves it; this holds only what the plug-in uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

namespace SharpSetup.Prerequisites.Base
{
    public abstract class PrerequisiteBase
    {
        [XmlIgnore]
        public PrerequisiteConfiguration Configuration { get; set; }

        public abstract string Name { get; }
        public abstract PrerequisiteStatus Status { get; }
        public abstract void Prepare();
        public abstract void Download();
        public abstract void Install();

        public virtual IDictionary<string, string> TranslatableStrings
        {
            get { return new Dictionary<string, string>(); }
        }
    }

    public class PrerequisiteConfiguration
    {
        private readonly PrerequisiteBase _prerequisite;

        public PrerequisiteConfiguration(PrerequisiteBase prerequisite, string name, XmlDocument xml, string archiveDirectory)
        {
            _prerequisite = prerequisite;
            Name = name;
            Xml = xml;
            Context = new PrerequisiteContext { ArchiveDirectory = archiveDirectory };
            Translations = new Dictionary<string, string>();
        }

        public string Name { get; private set; }
        public XmlDocument Xml { get; private set; }
        public PrerequisiteContext Context { get; private set; }
        public IDictionary<string, string> Translations { get; private set; }

        public string GetTranslationOrDefault(string key)
        {
            string text;
            return Translations.TryGetValue(key, out text) ? text : _prerequisite.TranslatableStrings[key];
        }
    }

    public class PrerequisiteContext
    {
        public string ArchiveDirectory { get; set; }
    }

    public class PrerequisiteStatus
    {
        public PrerequisiteStatusType Type { get; set; }
        public string Description { get; set; }
    }

    public enum PrerequisiteStatusType
    {
        Satisfied,
        Failed
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PrerequisiteIdAttribute : Attribute
    {
        public PrerequisiteIdAttribute(string id, string name)
        {
        }
    }

    public class DescriptionAttributeEnumTypeConverter<T> : EnumConverter
    {
        public DescriptionAttributeEnumTypeConverter() : base(typeof(T))
        {
        }

        private static string Describe(object value)
        {
            var description = (DescriptionAttribute)Attribute.GetCustomAttribute(
                typeof(T).GetField(value.ToString()), typeof(DescriptionAttribute));
            return description == null ? value.ToString() : description.Description;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return destinationType == typeof(string) && value is T ? Describe(value) : base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            foreach (T item in Enum.GetValues(typeof(T)))
            {
                if (Describe(item) == value as string)
                    return item;
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
