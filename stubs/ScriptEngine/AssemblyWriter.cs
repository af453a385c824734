// Stand-in for the script engine's code generator (see README): it writes a real assembly whose
// Program.Main prints the texts of the display statements of all sources, in order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Produire.Debugger;
using Produire.Parser;

namespace Produire.Compiler
{
	public static class AssemblyWriter
	{
		public delegate void ErrorHandler(string cause, string source, BreakRange position);

		/// <summary>
		/// Hands each error that no parser handler was told of to report, and writes nothing when a
		/// source has errors. A kind of Dll gives a library, whose public Program.Main is no entry
		/// point.
		/// </summary>
		public static bool Write(List<ProduireFile> sources, string path, PEFileKinds kind, int[] version,
			IDictionary<string, string> versionInfo, bool x86, string iconPath, string keyFile, ErrorHandler report)
		{
			bool valid = true;
			foreach (ProduireFile source in sources)
			{
				foreach (KeyValuePair<string, BreakRange> error in source.Errors)
				{
					if (!source.ErrorsReported && report != null) { report(error.Key, Path.GetFileName(source.FullPath), error.Value); }
					valid = false;
				}
			}
			if (!valid) { return false; }

			string fileName = Path.GetFileName(path);
			AssemblyName name = new AssemblyName(Path.GetFileNameWithoutExtension(path));
			name.Version = new Version(version[0], version[1], version[2], version[3]);
			if (File.Exists(keyFile)) { name.KeyPair = new StrongNameKeyPair(File.ReadAllBytes(keyFile)); }

			AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, Path.GetDirectoryName(Path.GetFullPath(path)));
			SetAttribute(assembly, typeof(AssemblyTitleAttribute), versionInfo, "タイトル");
			SetAttribute(assembly, typeof(AssemblyProductAttribute), versionInfo, "製品名");
			SetAttribute(assembly, typeof(AssemblyCopyrightAttribute), versionInfo, "著作権");

			ModuleBuilder module = assembly.DefineDynamicModule(name.Name, fileName);
			if (File.Exists(iconPath))
			{
				module.DefineManifestResource(Path.GetFileName(iconPath), new MemoryStream(File.ReadAllBytes(iconPath)), ResourceAttributes.Public);
			}

			TypeBuilder program = module.DefineType("Program", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
			MethodBuilder main = program.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
			ILGenerator il = main.GetILGenerator();
			MethodInfo writeLine = typeof(Console).GetMethod("WriteLine", new Type[] { typeof(string) });
			foreach (ProduireFile source in sources)
			{
				foreach (string text in source.Texts)
				{
					il.Emit(OpCodes.Ldstr, text);
					il.Emit(OpCodes.Call, writeLine);
				}
			}
			il.Emit(OpCodes.Ret);
			program.CreateType();

			if (kind != PEFileKinds.Dll) { assembly.SetEntryPoint(main, kind); }
			PortableExecutableKinds peKind = x86 ? PortableExecutableKinds.ILOnly | PortableExecutableKinds.Required32Bit : PortableExecutableKinds.ILOnly;
			assembly.Save(fileName, peKind, ImageFileMachine.I386);
			return true;
		}

		static void SetAttribute(AssemblyBuilder assembly, Type attribute, IDictionary<string, string> versionInfo, string key)
		{
			string value;
			if (versionInfo.TryGetValue(key, out value) && value != null)
			{
				assembly.SetCustomAttribute(new CustomAttributeBuilder(attribute.GetConstructor(new Type[] { typeof(string) }), new object[] { value }));
			}
		}
	}
}
