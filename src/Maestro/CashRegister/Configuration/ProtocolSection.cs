/*
 * Maps the protocolSection: a required current name and a protocols collection whose entries each
 * give a name, an assembly file and a type name. GetConfig reads the section from the program's
 * own config and GetDefinedConfig from a named file. The collection creates a ProtocolElement for
 * each entry and keys it by Name, so the current name is what finds the protocol to load.
 */
using System.Configuration;

namespace Maestro.CashRegister.Configuration
{
    /// <summary>
    /// The terminal protocols the program can load, and the name of the current one.
    /// </summary>
    public class ProtocolSection : ConfigurationSection
    {
        private const string SectionName = "protocolSection";

        public static ProtocolSection GetConfig()
        {
            return (ProtocolSection)ConfigurationManager.GetSection(SectionName);
        }

        public static ProtocolSection GetDefinedConfig(string fileName)
        {
            return DefinedConfig.GetSection<ProtocolSection>(fileName, SectionName);
        }

        [ConfigurationProperty("current", IsRequired = true)]
        public string Current
        {
            // Read-only; nothing in this section writes the current name back.
            get { return (string)this["current"]; }
        }

        [ConfigurationProperty("protocols")]
        public ProtocolCollection Protocols
        {
            get { return (ProtocolCollection)this["protocols"]; }
        }
    }

    public class ProtocolCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ProtocolElement();
        }

        /// <summary>
        /// The name is the key, so entries are told apart and looked up by name alone.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ProtocolElement)element).Name;
        }
    }

    /// <summary>
    /// A protocol by name, with the assembly and type that Activator loads for it.
    /// </summary>
    public class ProtocolElement : ConfigurationElement
    {
        /// <summary>
        /// IsKey makes the name the element's identity in the collection, matching GetElementKey.
        /// </summary>
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)this["name"]; }
        }

        [ConfigurationProperty("assemblyFile", IsRequired = true)]
        public string AssemblyFile
        {
            get { return (string)this["assemblyFile"]; }
        }

        [ConfigurationProperty("typeName", IsRequired = true)]
        public string TypeName
        {
            get { return (string)this["typeName"]; }
        }
    }
}
