// Part of the Android host stand-in: the program's assemblies (every dll of its folder, as an
// installed app has them all), the app's own ones among them, and their static state, which is
// set back to its first values when the app starts again in the same process (as a new process
// would have it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Android.Host
{
	internal static class AppAssemblies
	{
		static readonly object s_lock = new object();
		static readonly Dictionary<FieldInfo, object> s_firstValues = new Dictionary<FieldInfo, object>();
		static readonly HashSet<Assembly> s_recorded = new HashSet<Assembly>();
		static bool s_loaded;

		public static Assembly[] All()
		{
			lock (s_lock)
			{
				if (!s_loaded)
				{
					s_loaded = true;
					foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
					{
						try
						{
							Assembly.Load(AssemblyName.GetAssemblyName(file));
						}
						catch (Exception)
						{
							// Not a managed assembly, or not loadable here.
						}
					}
				}
			}
			return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
		}

		public static Type FindActivity(string fullName)
		{
			foreach (var assembly in All())
			{
				var type = assembly.GetType(fullName, false);
				if (type != null && typeof(App.Activity).IsAssignableFrom(type))
				{
					return type;
				}
			}
			return null;
		}

		/// <summary>
		/// The activity's assembly and the assemblies it uses that are built on Xamarin.Forms
		/// (the app's own code), not Forms itself nor this stand-in.
		/// </summary>
		public static List<Assembly> OfApp(Type activityType)
		{
			var found = new List<Assembly>();
			var todo = new Stack<Assembly>();
			todo.Push(activityType.Assembly);
			while (todo.Count > 0)
			{
				var assembly = todo.Pop();
				if (found.Contains(assembly))
				{
					continue;
				}
				found.Add(assembly);
				foreach (var reference in assembly.GetReferencedAssemblies())
				{
					Assembly referenced;
					try
					{
						referenced = Assembly.Load(reference);
					}
					catch (Exception)
					{
						continue;
					}
					if (IsOwnCode(referenced))
					{
						todo.Push(referenced);
					}
				}
			}
			return found;
		}

		static bool IsOwnCode(Assembly assembly)
		{
			var name = assembly.GetName().Name;
			return assembly != typeof(AppAssemblies).Assembly
				&& !name.StartsWith("Xamarin.", StringComparison.Ordinal)
				&& assembly.GetReferencedAssemblies().Any(r => r.Name == "Xamarin.Forms.Core");
		}

		static IEnumerable<FieldInfo> StaticFields(Assembly assembly)
		{
			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types.Where(t => t != null).ToArray();
			}
			return types
				.Where(t => !t.ContainsGenericParameters)
				.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(f => !f.IsLiteral && !f.IsInitOnly);
		}

		/// <summary>
		/// Keeps the first values of the app's changeable static fields (once per assembly and
		/// process).
		/// </summary>
		public static void RecordFirstValues(IEnumerable<Assembly> assemblies)
		{
			lock (s_lock)
			{
				foreach (var assembly in assemblies.Where(a => s_recorded.Add(a)))
				{
					foreach (var field in StaticFields(assembly))
					{
						try
						{
							s_firstValues[field] = field.GetValue(null);
						}
						catch (Exception)
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets the app's static fields back to their first values.
		/// </summary>
		public static void RestoreFirstValues()
		{
			lock (s_lock)
			{
				foreach (var entry in s_firstValues)
				{
					entry.Key.SetValue(null, entry.Value);
				}
			}
		}
	}
}
