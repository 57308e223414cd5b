/*
 * Attribute for fields, at most one per field, not inherited, carrying a fixed name.
 */
using System;

namespace ProductionControl.Domain
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
	public class NameAttribute : Attribute
	{
		public NameAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
