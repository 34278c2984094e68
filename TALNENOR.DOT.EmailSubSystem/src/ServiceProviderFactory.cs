/*
 * Builds a service object from a configuration section read as an IDictionary. One entry names the
 * type to create, and the remaining entries are passed to that type's constructor.
 * CreateFromConfigSection reads the section, CreateFromConfig copies it and pulls out the type
 * entry, and Create loads the type by name and instantiates it through reflection.
 */
using System;
using System.Collections;
using System.Configuration;
using TALNENOR.DOT.Common;

namespace TALNENOR.DOT.EmailSubSystem
{
    internal sealed class ServiceProviderFactory
    {
        public static object CreateFromConfigSection(string sectionName)
        {
            return CreateFromConfigSection(sectionName, null);
        }

        public static object CreateFromConfigSection(string sectionName, string typeAttributeName)
        {
            IDictionary config = (IDictionary)ConfigurationManager.GetSection(sectionName);
            return CreateFromConfig(config, typeAttributeName);
        }

        public static object Create(string typeSpec, IDictionary settings)
        {
            if (typeSpec.Length == 0)
            {
                return null;
            }
            // An unknown type name throws here instead of returning null. When settings are given,
            // the type needs a public constructor that takes a single IDictionary.
            Type t = Type.GetType(typeSpec, true);
            if (settings != null)
            {
                return Activator.CreateInstance(t, new object[] { settings });
            }
            else
            {
                return Activator.CreateInstance(t);
            }
        }

        private static object CreateFromConfig(IDictionary config, string typeKey)
        {
            // A missing section yields null rather than an error.
            if (config == null)
            {
                return null;
            }
            
            // Working on a copy leaves the dictionary from configuration unchanged by the Remove
            // below; the section object must implement ICloneable.
            config = (IDictionary)((ICloneable)config).Clone();
            typeKey = Mask.EmptyString(typeKey, "type");
            string typeSpec = Mask.NullString((string)config[typeKey]);
            // The type-name key (such as "provider") is not passed on as a setting.
            config.Remove(typeKey);
            return Create(typeSpec, config);
        }

        /// <summary>
        /// Blocks instantiation, since every member is static.
        /// </summary>
        private ServiceProviderFactory() { throw new NotSupportedException(); }
    }
}
