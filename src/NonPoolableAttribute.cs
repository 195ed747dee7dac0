/*
 * Marks a class, and its subclasses, as excluded from ObjectPool.
 */
using System;

namespace Glow
{
	[AttributeUsageAttribute (AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class NonPoolableAttribute : Attribute
	{
		public NonPoolableAttribute ()
		{
		}

	}
}
