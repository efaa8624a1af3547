using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace LORREVEX.Framework.TestManager
{
	/// <summary>
	/// Registers the COM classes of an assembly as regasm does: a class key for each COM-visible
	/// class, then the class's own ComRegisterFunction.
	/// </summary>
	public static class Compiler
	{
		public static void Register(string path, bool codebase)
		{
			Assembly assembly = Assembly.LoadFrom(path);
			foreach (Type t in ComClasses(assembly))
			{
				using (RegistryKey classKey = Registry.ClassesRoot.CreateSubKey(@"CLSID\{" + t.GUID + "}"))
				{
					classKey.SetValue(string.Empty, t.FullName);
					using (RegistryKey serverKey = classKey.CreateSubKey("InprocServer32"))
					{
						serverKey.SetValue(string.Empty, "mscoree.dll");
						serverKey.SetValue("Class", t.FullName);
						serverKey.SetValue("Assembly", assembly.FullName);
						if (codebase) serverKey.SetValue("CodeBase", new Uri(path).AbsoluteUri);
					}
				}
				Call<ComRegisterFunctionAttribute>(t);
			}
		}

		public static void Unregister(string path)
		{
			foreach (Type t in ComClasses(Assembly.LoadFrom(path)))
			{
				Call<ComUnregisterFunctionAttribute>(t);
				Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\{" + t.GUID + "}", false);
			}
		}

		private static Type[] ComClasses(Assembly assembly)
		{
			return Array.FindAll(assembly.GetExportedTypes(), t => t.IsClass && !t.IsAbstract && IsComVisible(t) && t.GetConstructor(Type.EmptyTypes) != null);
		}

		/// <summary>
		/// The class's ComVisible, else its assembly's, else visible. Mono gives a class without a
		/// Guid attribute no class id, so such a class is left out there.
		/// </summary>
		private static bool IsComVisible(Type t)
		{
			ComVisibleAttribute visible = (ComVisibleAttribute)(Attribute.GetCustomAttribute(t, typeof(ComVisibleAttribute), false) ?? Attribute.GetCustomAttribute(t.Assembly, typeof(ComVisibleAttribute)));
			return (visible == null || visible.Value) && t.GUID != Guid.Empty;
		}

		private static void Call<T>(Type t) where T : Attribute
		{
			foreach (MethodInfo method in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (method.IsDefined(typeof(T), false)) method.Invoke(null, new object[] { t });
			}
		}
	}
}
