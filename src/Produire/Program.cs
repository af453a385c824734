/*
 * Reads command-line options and one Produire script or project path, gathers the sources, and
 * compiles them into a file beside the input. Options apply in argument order, so a later option
 * overrides an earlier one of the same kind, and the compiler defaults are set before the loop so
 * that options can replace them. When a project is given, its version, version info, runtime kind
 * and any icon are applied after the options and take precedence over them. The CompileError
 * handler is attached before Compile runs so that errors are reported as they occur.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Produire;
using Produire.Compiler;
using Produire.Debugger;

namespace Produire
{
	static class Program
	{
		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Console.WriteLine("■☆Ｐ　プロデル コンパイラ Ver." + ScriptEngine.Version + "　Ｐ☆■");
			Console.WriteLine(" Copyright(C) 2007-2021 compiler-vendor.example. All rights reserved.");

			ScriptFullCompiler compiler = new ScriptFullCompiler();
			CompileParameter param = compiler.Parameter;
			// The defaults are 32-bit only with plugins merged into the output, and /anycpu,
			// /noplugins and /copydlls change them.
			param.X86ModeOnly = true;
			param.Packaging = PluginPackaging.Merge;

			string filename = null;
			FullCompileMode mode = FullCompileMode.Console;
			// Only /library (or /lib) changes the extension, so the output stays .exe unless one
			// of those appears.
			string ext = ".exe";

			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "/?":
					case "/help":
					case "--help":
						Console.WriteLine();
						Console.WriteLine("使い方: rdrc [オプション] [.rdr/.rdrproj]");
						Console.WriteLine("[オプション]");
						Console.WriteLine("  /? または /help\tこの使い方に関するメッセージを表示します。");
						Console.WriteLine("  /desktop\tデスクトップアプリとしてコンパイルします。");
						Console.WriteLine("  /console\tコンソールアプリとしてコンパイルします。[既定値]");
						Console.WriteLine("  /library\tCLI準拠のライブラリとしてコンパイルします。");
						Console.WriteLine();
						Console.WriteLine("  /x86\t32ビット用の実行可能ファイルを生成します。[既定値]");
						Console.WriteLine("  /anycpu\tOSのビット数に応じて起動する実行可能ファイルを生成します。");
						Console.WriteLine("  /noplugins\tプラグインを同梱しません。");
						Console.WriteLine("  /copydlls\tプラグインを同梱せず同じフォルダへコピーします。");
						Console.WriteLine();
						Console.WriteLine("  /icon [アイコンパス]\t指定したアイコンを使用します。");
						Console.WriteLine("  /version 0.0.0.0\t指定したバージョン番号を記録します。");
						Console.WriteLine("[.rdr/.rdrproj]");
						Console.WriteLine("　プロデルファイルまたはプロデルプロジェクトを指定します。");
						// Help prints and exits without compiling, even when a file was also
						// given.
						return;

					case "/win":
					case "/winexe":
					case "/desktop":
						mode = FullCompileMode.DesktopExe;
						break;
					case "/lib":
					case "/library":
						mode = FullCompileMode.Library;
						ext = ".dll";
						break;
					case "/exe":
					case "/console":
						mode = FullCompileMode.Console;
						break;

					case "/noplugins":
						param.Packaging = PluginPackaging.None;
						break;
					case "/x86":
						param.X86ModeOnly = true;
						break;
					case "/anycpu":
						param.X86ModeOnly = false;
						break;
					case "/copydlls":
						param.Packaging = PluginPackaging.CopyExternal;
						break;

					case "/icon":
						// /icon and /version take the following argument as their value and skip
						// it by advancing i.
						compiler.IconPath = args[++i];
						break;
					case "/version":
						{
							// Each of the dot-separated parts given is parsed on its own; a part
							// that fails to parse becomes 0, so "2.x.0.1" records 2.0.0.1, and a
							// part not given keeps its earlier value.
							string[] vers = args[++i].Split(new char[] { '.' });
							// Parts beyond the fourth are ignored, so "1.2.3.4.5" records 1.2.3.4.
							int.TryParse(vers[0], out compiler.ProjectVersion[0]);
							if (vers.Length > 1) { int.TryParse(vers[1], out compiler.ProjectVersion[1]); }
							if (vers.Length > 2) { int.TryParse(vers[2], out compiler.ProjectVersion[2]); }
							if (vers.Length > 3) { int.TryParse(vers[3], out compiler.ProjectVersion[3]); }
						}
						break;

					default:
						// Any argument that matches no option is taken as the input path, and if
						// several are given the last one wins.
						filename = args[i];
						break;
				}
			}

			Console.WriteLine();

			if (string.IsNullOrEmpty(filename))
			{
				Console.WriteLine("プロデルプログラムまたはプロデルプロジェクトが指定されていません。");
				return;
			}

			List<ProduireFile> sources = new List<ProduireFile>();

			Console.WriteLine("次のソースファイルをコンパイルします。");
			Console.WriteLine("　" + Path.GetFileName(filename));
			Console.WriteLine();
			Console.WriteLine("プログラムを解析中...");

			// The comparison is exact, so only a lowercase .rdr extension loads a single script,
			// and every other path, including ".RDR", is read as a project.
			if (Path.GetExtension(filename) == ".rdr")
			{
				sources.Add(ProduireFile.Load(filename));
			}
			else
			{
				RdrProject project = RdrProject.LoadProject(filename);
				if (project == null)
				{
					Console.WriteLine("プロデルプロジェクトを読み込めませんでした。");
					return;
				}
				if (!string.IsNullOrEmpty(project.IconFile))
				{
					compiler.IconPath = project.IconFile;
				}
				// The whole array is replaced, so any /version value is lost, and a project that
				// records no version yields 1.0.0.0.
				compiler.ProjectVersion = project.ProjectVersion;
				compiler.VersionInfo = project.VersionInfo;
				// A project without a 一覧 element has no Unit and so no scripts.
				if (project.Unit != null)
				{
					foreach (var entry in project.Unit.List)
					{
						sources.Add(entry.ProduireFile);
					}
				}
				// 実行形式に合わせてコンパイル
				switch (project.RuntimeKind)
				{
					case RuntimeKind.Executable:
					case RuntimeKind.CompliedExecutable:
						mode = FullCompileMode.DesktopExe;
						break;
					case RuntimeKind.Console:
					case RuntimeKind.CompliedConsole:
						mode = FullCompileMode.Console;
						break;
					case RuntimeKind.Library:
					case RuntimeKind.CompliedLibrary:
						mode = FullCompileMode.Library;
						break;
				}
			}

			// 生成先パスを指定してコンパイル
			string fullOutputPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(filename)), Path.GetFileNameWithoutExtension(filename)) + ext;

			Console.WriteLine("中間コードを生成中...");
			compiler.CompileError += new ScriptFullCompiler.CompileErrorHandler(compiler_CompileError);
			// Its boolean result alone chooses between the success and failure messages.
			if (compiler.Compile(sources, fullOutputPath, mode))
			{
				Console.WriteLine();
				Console.WriteLine("次のファイルが生成されました！");
				Console.WriteLine("　" + fullOutputPath);
			}
			else
			{
				Console.WriteLine();
				Console.WriteLine("失敗しました。");
			}
		}

		/// <summary>
		/// Handles CompileError by printing the message and the range's text, then returns false to
		/// the compiler.
		/// </summary>
		private static bool compiler_CompileError(string message, BreakRange range)
		{
			Console.WriteLine("エラー:" + message + " 場所:" + range.ToString());
			return false;
		}
	}
}
