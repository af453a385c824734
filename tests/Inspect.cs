// Test helper for run.sh: prints on one line what the tests check of a compiled assembly, then
// calls its Program.Main.
using System;
using System.IO;
using System.Reflection;

static class Inspect
{
	static void Main(string[] args)
	{
		string path = Path.GetFullPath(args[0]);
		byte[] image = File.ReadAllBytes(path);
		Assembly assembly = Assembly.LoadFile(path);
		PortableExecutableKinds kind;
		ImageFileMachine machine;
		assembly.ManifestModule.GetPEKind(out kind, out machine);
		Console.Write(assembly.FullName + " kind=" + kind + " subsystem=" + BitConverter.ToUInt16(image, BitConverter.ToInt32(image, 60) + 92) + " entry=" + (assembly.EntryPoint != null));
		foreach (CustomAttributeData attribute in assembly.GetCustomAttributesData())
		{
			Console.Write(" " + attribute.AttributeType.Name + "=" + attribute.ConstructorArguments[0].Value);
		}
		foreach (string resource in assembly.GetManifestResourceNames())
		{
			Console.Write(" resource=" + resource);
		}
		Console.WriteLine();
		assembly.GetType("Program").GetMethod("Main").Invoke(null, null);
	}
}
