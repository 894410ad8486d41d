/*
 * Maps types to creator delegates and builds a value on each Resolve call.
 */
using System;
using System.Collections.Generic;

namespace Briveren.Client.Services
{
	public static class SimpleDependencyResolver
	{
		public delegate object Creator ();
		
		private static readonly Dictionary <Type, Creator> typeToCreator = new Dictionary<Type, Creator>();

		public static void Register <T> (Creator creator)
		{
			// A second registration for the same type throws ArgumentException.
			typeToCreator.Add (typeof(T), creator);
		}
		
		public static T Resolve <T> ()
		{
			if (!typeToCreator.ContainsKey (typeof (T)))
				throw new InvalidOperationException (string.Format ("Don't know how to create type {0}", typeof (T).ToString ()));
			
			// A creator result not assignable to T throws InvalidCastException.
			return (T)typeToCreator [typeof (T)] ();
		}
	}
}
