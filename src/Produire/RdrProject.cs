/*
 * Loads a Produire project, which is an XML document with a プロジェクト root, into an RdrProject
 * holding the parsed sources, version numbers, version info, icon path and runtime kind.
 * LoadProject reads the 一覧 list first and parses its files into a SourceUnit. The バージョン, リソース and
 * 実行開始 elements are read only when 一覧 exists, so a project without it keeps the constructor's
 * defaults. Items with missing attributes are skipped rather than treated as errors.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Produire;
using Produire.Compiler;
using Produire.Parser;

namespace Produire
{
	class RdrProject
	{
		/// <summary>
		/// Holds four version parts, and the constructor makes the default 1.0.0.0.
		/// </summary>
		internal int[] ProjectVersion = new int[4];
		internal Produire.Parser.SourceUnit Unit;

		internal readonly Dictionary<string, string> VersionInfo;
		internal string IconFile;
		internal RuntimeKind RuntimeKind;

		// プロデルプロジェクト形式のキー
		const string プロジェクト = "プロジェクト";
		const string 一覧 = "一覧";
		const string バージョン = "バージョン";
		const string リソース = "リソース";
		const string 実行開始 = "実行開始";
		const string パス = "パス";
		const string モード = "モード";
		const string 形式 = "形式";
		const string 位置 = "位置";
		const string 項目 = "項目";
		const string 開始 = "開始";
		const string 開く = "開く";

		internal RdrProject()
		{
			ProjectVersion[0] = 1;
			VersionInfo = new Dictionary<string, string>();
		}

		internal static RdrProject LoadProject(string fullPath)
		{
			string wdir = System.IO.Path.GetDirectoryName(fullPath);

			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load(fullPath);
			}
			catch (Exception)
			{
				// A missing file or malformed XML yields null instead of an exception, and Program
				// reports it.
				return null;
			}
			if (doc.DocumentElement.Name != プロジェクト) { return null; }

			RdrProject project = new RdrProject();
			Produire.Parser.SourceUnit unit = null;

			XmlElement list = doc.DocumentElement[一覧];
			if (list != null)
			{
				List<string> filesList = new List<string>();
				foreach (XmlNode node in list.ChildNodes)
				{
					if (node.Name != 項目) { continue; }
					XmlAttribute path = node.Attributes[位置];
					if (path != null)
					{
						string filePath = path.Value;
						// A second character of ':' marks a drive-letter path such as D:\a.rdr,
						// which is kept as written, while src\main.rdr in C:\proj becomes
						// C:\proj\src\main.rdr.
						if (filePath.Length > 0 && !filePath.Substring(1).StartsWith(":"))
						{
							// 絶対参照でない場合はプロジェクトファイルのあるフォルダからの相対パスと仮定して、絶対パスに直す
							filePath = System.IO.Path.Combine(wdir, filePath);
						}
						XmlAttribute start = node.Attributes[開始];
						// Only the exact value ○ counts as a start flag, and with several flagged
						// items the last one read ends up first, because each is inserted at index
						// 0.
						if (start != null && start.Value == "○")
						{
							// 開始フラグがオンの場合は、ファイルリストの先頭に持ってくる
							filesList.Insert(0, filePath);
						}
						else
						{
							// 開始フラグがオフの場合は、そのままリストへ
							filesList.Add(filePath);
						}
					}
				}

				ScriptParser sparse = new ScriptParser(true);
				sparse.IsRtfNewLine = false;
				unit = Produire.Parser.SourceUnit.Load(filesList.ToArray(), sparse);

				XmlElement verinfo = doc.DocumentElement[バージョン];
				if (verinfo != null)
				{
					XmlAttribute attr = verinfo.Attributes["値"];
					if (attr != null)
					{
						string[] vers = attr.Value.Split(new char[] { '.' });
						project.ProjectVersion = new int[4];
						int.TryParse(vers[0], out project.ProjectVersion[0]);
						if (vers.Length > 1) { int.TryParse(vers[1], out project.ProjectVersion[1]); }
						if (vers.Length > 2) { int.TryParse(vers[2], out project.ProjectVersion[2]); }
						if (vers.Length > 3) { int.TryParse(vers[3], out project.ProjectVersion[3]); }
					}

					foreach (XmlNode node in verinfo.ChildNodes)
					{
						if (node.Name != 項目) { continue; }
						XmlAttribute key = node.Attributes["名前"];
						XmlAttribute val = node.Attributes["値"];
						if (key != null && val != null)
						{
							// A repeated name keeps the last value read.
							project.VersionInfo[key.Value] = val.Value;
						}
					}
				}

				XmlElement resource = doc.DocumentElement[リソース];
				if (resource != null)
				{
					foreach (XmlNode node in resource.ChildNodes)
					{
						if (node.Name != 項目) { continue; }
						XmlAttribute key = node.Attributes["名前"];
						XmlAttribute val = node.Attributes["値"];
						if (key == null || val == null) { continue; }
						switch (key.Value)
						{
							case "アイコン":
								// Only the アイコン key is used, and its value is stored as written,
								// not resolved against the project folder.
								project.IconFile = val.Value;
								break;
						}
					}
				}

				XmlElement execution = doc.DocumentElement[実行開始];
				if (execution != null)
				{
					XmlAttribute type = execution.Attributes[形式];
					if (type != null)
					{
						// Enum.Parse needs the attribute to name a RuntimeKind member exactly or
						// give its number, and any other value throws ArgumentException out of
						// LoadProject.
						project.RuntimeKind = (RuntimeKind)Enum.Parse(typeof(RuntimeKind), type.Value);
					}
				}
			}

			project.Unit = unit;

			return project;
		}
	}
}
