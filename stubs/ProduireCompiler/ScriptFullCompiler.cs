// Stand-in for the engine's compiler API as src/Produire calls it (see README). It hands on to the
// engine stand-in's AssemblyWriter; Packaging is kept and changes nothing, as the stand-in has no
// plugins.
using System.Collections.Generic;
using System.Reflection.Emit;
using Produire.Debugger;
using Produire.Parser;

namespace Produire.Compiler
{
	public enum FullCompileMode
	{
		Console,
		DesktopExe,
		Library
	}

	public enum PluginPackaging
	{
		Merge,
		None,
		CopyExternal
	}

	public class CompileParameter
	{
		public bool X86ModeOnly;
		public PluginPackaging Packaging;
	}

	public class ScriptFullCompiler
	{
		public delegate bool CompileErrorHandler(string message, BreakRange range);

		public event CompileErrorHandler CompileError;

		public readonly CompileParameter Parameter = new CompileParameter();
		public string IconPath;
		public int[] ProjectVersion = { 1, 0, 0, 0 };
		public Dictionary<string, string> VersionInfo = new Dictionary<string, string>();

		public bool Compile(List<ProduireFile> sources, string path, FullCompileMode mode)
		{
			PEFileKinds kind = mode == FullCompileMode.Library ? PEFileKinds.Dll
				: mode == FullCompileMode.DesktopExe ? PEFileKinds.WindowApplication : PEFileKinds.ConsoleApplication;
			return AssemblyWriter.Write(sources, path, kind, ProjectVersion, VersionInfo, Parameter.X86ModeOnly, IconPath, null,
				delegate (string cause, string source, BreakRange position)
				{
					if (CompileError != null) { CompileError(cause + " (" + source + ")", position); }
				});
		}
	}
}
