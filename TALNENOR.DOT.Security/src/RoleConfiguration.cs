/*
 * Turns a custom configuration section into typed objects. GetConfig fetches the section by its
 * path. The section holds one required collection of role-up entries, each with a name, a target
 * and an optional inclusive flag, plus two optional collections of plain role names. Each
 * collection creates its own element type and keys its entries by the name attribute.
 */
using System;
using System.Configuration;

namespace TALNENOR.DOT.Security {
	/// <summary>
	/// Reads the "TALNENOR/RoleProvider" section: roles to merge into others (required), plus
	/// optional lists of roles to use and to ignore.
	/// </summary>
	public class RoleConfiguration: ConfigurationSection {
		
		//IMPLEMENT STATIC CONFIGURATION RETREVAL
		public static RoleConfiguration GetConfig() {
			// The as cast gives null both when the section is not declared and when it is declared
			// with a different handler type.
			return ConfigurationManager.GetSection("TALNENOR/RoleProvider") as RoleConfiguration;
		}
		
		/// <summary>
		/// Because this element is required, a section that leaves it out fails with a
		/// configuration error when the section is loaded, not when this property is read.
		/// </summary>
		[ConfigurationProperty("RolesToRoleUp", IsRequired = true)]
		public RoleConfigurationRoleUpRoleCollection RolesToRoleUp
		{
			get {
				if (this["RolesToRoleUp"] == null) return null;
				return this["RolesToRoleUp"] as RoleConfigurationRoleUpRoleCollection;
			}
		}

		[ConfigurationProperty("RolesToUse", IsRequired = false)]
		public RoleConfigurationRoleCollection RolesToUse {
			get {
				if (this["RolesToUse"] == null) return null;
				return this["RolesToUse"] as RoleConfigurationRoleCollection;
			}
		}

		[ConfigurationProperty("RolesToIgnore", IsRequired = false)]
		public RoleConfigurationRoleCollection RolesToIgnore {
			get {
				if (this["RolesToIgnore"] == null) return null;
				return this["RolesToIgnore"] as RoleConfigurationRoleCollection;
			}
		}
		
	}
	
	public class RoleConfigurationRoleUpRole: ConfigurationElement
	{
		[ConfigurationProperty("name", IsRequired = true)]
		public string Name
		{
			get { return this["name"] as string; }
		}
		[ConfigurationProperty("to", IsRequired = true)]
		public string To
		{
			get { return this["to"] as string; }
		}
		[ConfigurationProperty("inclusive", IsRequired = false)]
		public bool Inclusive
		{
			// The property is typed bool, so the stored value is a boxed bool whose ToString gives
			// "True" or "False". Lowercasing lets it match "true", and an omitted attribute reads
			// as the default false.
			get {
				if (this["inclusive"] != null) {
					if (this["inclusive"].ToString().ToLower().Equals("true")) return true;
				}
				return false;
			}
		}
	}
	
	public class RoleConfigurationRole: ConfigurationElement
	{
		[ConfigurationProperty("name", IsRequired = true)]
		public string Name
		{
			get { return this["name"] as string; }
		}
	}
	
	public class RoleConfigurationRoleUpRoleCollection: ConfigurationElementCollection
	{
		public RoleConfigurationRoleUpRole this[int index]
		{
			get { return BaseGet(index) as RoleConfigurationRoleUpRole; }
			// Replaces the element at a position: the existing one is removed first so the insert
			// lands at the same index instead of pushing the old element down to index + 1.
			set
			{
				if (BaseGet(index) != null)
				{
					BaseRemoveAt(index);
				}
				BaseAdd(index, value);
			}
		}
		protected override ConfigurationElement CreateNewElement()
		{
			return new RoleConfigurationRoleUpRole();
		}
		protected override Object GetElementKey(ConfigurationElement element)
		{
			return ((RoleConfigurationRoleUpRole)element).Name;
		}
	}
	
	public class RoleConfigurationRoleCollection: ConfigurationElementCollection
	{
		public RoleConfigurationRole this[int index]
		{
			get { return BaseGet(index) as RoleConfigurationRole; }
			set
			{
				if (BaseGet(index) != null)
				{
					BaseRemoveAt(index);
				}
				BaseAdd(index, value);
			}
		}
		protected override ConfigurationElement CreateNewElement()
		{
			return new RoleConfigurationRole();
		}
		protected override Object GetElementKey(ConfigurationElement element)
		{
			return ((RoleConfigurationRole)element).Name;
		}
	}
	
}
