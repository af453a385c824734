#!/usr/bin/env bash
# Builds both compilers, runs them on small scripts and projects written into a temporary folder,
# runs what they compile with mono, and checks what comes back.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
export LANG=C.UTF-8
dotnet build "$root/rdrc.slnx" -c Release -nologo -v q || exit 1
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
cd "$work"
mcs -out:inspect.exe "$root/tests/Inspect.cs" || exit 1
sn -q -k key.snk >/dev/null
P="mono $root/bin/Produire/rdrc.exe"
C="mono $root/bin/CommandLine/rdrc.exe"
passed=0
failed=0

# check NAME TEXT PATTERN...: passes when TEXT holds every PATTERN.
check() {
	local name=$1 text=$2 pattern
	shift 2
	for pattern in "$@"; do
		if ! grep -qF -- "$pattern" <<<"$text"; then
			printf 'FAIL %s: no "%s" in:\n%s\n' "$name" "$pattern" "$text"
			failed=$((failed + 1))
			return
		fi
	done
	echo "ok $name"
	passed=$((passed + 1))
}

# inspect FILE: one line of what FILE is, then what its Program.Main prints, all joined with |.
inspect() { mono inspect.exe "$1" 2>&1 | tr '\n' '|'; }

printf '// 挨拶\n\n「こんにちは」を表示する\n  「世界」を表示\n' > hello.rdr
printf '「A」を表示する\n' > a.rdr
mkdir sub
printf '「B」を表示する\n' > sub/b.rdr
printf '「A」を表示する\n  あいうえ\n' > bad.rdr
printf 'icon' > app.ico
printf '※ライブラリ\n「A」を表示する\n' > lib.rdr
printf 'x' | tee broken.rdrproj > broken.rdproj
printf '<プロジェクト/>' | tee empty.rdrproj > empty.rdproj

# src/Produire
check "Produire help" "$($P '/?')" "使い方: rdrc" "/library"
check "Produire without a file" "$($P)" "プロデルプログラムまたはプロデルプロジェクトが指定されていません。"
out=$($P hello.rdr; mono hello.exe | tr '\n' '|'; inspect hello.exe)
check "Produire script to console exe" "$out" "　$work/hello.exe" "こんにちは|世界|" "Version=1.0.0.0" "kind=ILOnly, Required32Bit subsystem=3 entry=True"
check "Produire /desktop" "$($P /desktop hello.rdr >/dev/null; inspect hello.exe)" "subsystem=2 entry=True"
check "Produire /console after /win" "$($P /win /console hello.rdr >/dev/null; inspect hello.exe)" "subsystem=3 entry=True"
check "Produire /library" "$($P /library hello.rdr >/dev/null; inspect hello.dll)" "entry=False" "|こんにちは|世界|"
check "Produire /anycpu" "$($P /anycpu hello.rdr >/dev/null; inspect hello.exe)" "kind=ILOnly subsystem"
check "Produire /x86 after /anycpu" "$($P /anycpu /x86 hello.rdr >/dev/null; inspect hello.exe)" "kind=ILOnly, Required32Bit"
check "Produire /noplugins and /copydlls" "$($P /noplugins a.rdr; $P /copydlls a.rdr)" "生成されました" "生成されました"
check "Produire /icon and /version" "$($P /icon app.ico /version 2.7.1.8 hello.rdr >/dev/null; inspect hello.exe)" "Version=2.7.1.8" "resource=app.ico"
check "Produire /version with two parts" "$($P /version 2.5 a.rdr >/dev/null; inspect a.exe)" "Version=2.5.0.0"
cat > app.rdrproj <<'XML'
<プロジェクト>
  <一覧>
    <項目 位置="sub/b.rdr" />
    <項目 位置="a.rdr" 開始="○" />
  </一覧>
  <バージョン 値="4.3.2.1">
    <項目 名前="製品名" 値="Demo" />
    <項目 名前="著作権" 値="(C) Demo" />
  </バージョン>
  <リソース><項目 名前="アイコン" 値="app.ico" /></リソース>
  <実行開始 形式="CompliedExecutable" />
</プロジェクト>
XML
check "Produire project" "$($P /version 9.9.9.9 app.rdrproj >/dev/null; inspect app.exe)" "Version=4.3.2.1" "subsystem=2" \
	"AssemblyProductAttribute=Demo AssemblyCopyrightAttribute=(C) Demo resource=app.ico" "|A|B|"
check "Produire script error" "$($P bad.rdr; echo "[$(ls bad.*)]")" "エラー:解釈できない文です: あいうえ (bad.rdr) 場所:2行目 3桁目" \
	"失敗しました。" "[bad.rdr]"
check "Produire project that cannot be read, and one without a list" "$($P broken.rdrproj; $P empty.rdrproj)" \
	"プロデルプロジェクトを読み込めませんでした。" "　$work/empty.exe"

# src/CommandLine
check "CommandLine help" "$(for o in -h --help '/?'; do $C $o | grep -c 'usage: rdrc'; done | tr '\n' ' ')" "1 1 1 "
check "CommandLine without a file" "$($C 2>&1 >/dev/null; echo "rc=$?")" "コンパイル対象とするファイルを指定してください。" "rc=1"
out=$($C hello.rdr; echo "rc=$?"; mono hello.rdx | tr '\n' '|'; inspect hello.rdx)
check "CommandLine script to rdx" "$out" "ReDreamer Compiler Version" "    $work/hello.rdx" "rc=0" "こんにちは|世界|" \
	"Version=1.0.0.0" "kind=ILOnly subsystem=3 entry=True AssemblyTitleAttribute=hello"
check "CommandLine -quiet" "[$($C -quiet hello.rdr 2>&1)]" "[]"
check "CommandLine -executable" "$($C -quiet -executable hello.rdr; inspect hello.rdx)" "subsystem=2 entry=True"
check "CommandLine -exe after -executable" "$($C -quiet -executable -exe hello.rdr; inspect hello.rdx)" "subsystem=3 entry=True"
check "CommandLine -library" "$($C -quiet -lib hello.rdr; inspect hello.dll)" "entry=False" "|こんにちは|世界|"
check "CommandLine -runtime" "$($C -r hello.rdr; inspect hello.rdx)" "実行用にコンパイルを開始しました。" "subsystem=3 entry=True" "|こんにちは|世界|"
check "CommandLine -runtime -library" "$($C -quiet -runtime -library a.rdr; inspect a.dll)" "entry=False" "|A|"
check "CommandLine --x86" "$($C -quiet --x86 hello.rdr; inspect hello.rdx)" "kind=ILOnly, Required32Bit"
check "CommandLine -any after -x86" "$($C -quiet -x86 -any hello.rdr; inspect hello.rdx)" "kind=ILOnly subsystem"
check "CommandLine -version and -key-file" "$($C -quiet -version 2.5 -key-file key.snk hello.rdr; inspect hello.rdx; sn -v hello.rdx)" \
	"Version=2.5.0.0" "hello.rdx is strongnamed"
out=$($C -quiet -full-only -uac-mode -mono -pdb -key-container box a.rdr; echo "rc=$?"; inspect a.rdx)
check "CommandLine kept options" "$out" "rc=0" "|A|"
check "CommandLine library annotation after -exe" "$($C -quiet -exe lib.rdr; inspect lib.rdx)" "entry=False" "|A|"
check "CommandLine icon beside the script" "$(cp app.ico hello.ico; $C -quiet hello.rdr; rm hello.ico; inspect hello.rdx)" "resource=hello.ico"
cat > app.rdproj <<'XML'
<プロジェクト 名="DemoTitle" x86モードのみ="する" 調和="しない">
  <リソース>
    <パス 位置="sub/b.rdr" />
    <パス 位置="a.rdr" モード="する" />
  </リソース>
  <バージョン 数="4.3">
    <パス 名="製品名" 数="Demo" />
  </バージョン>
  <資源><パス 名="アイコン" 数="app.ico" /></資源>
  <データ バージョン情報="CompliedConsole" />
</プロジェクト>
XML
out=$($C -version 9.9 -any app.rdproj; inspect app.rdx)
check "CommandLine project" "$out" "コンパイルを開始しました。" "Version=4.3.0.0" "kind=ILOnly, Required32Bit subsystem=3" \
	"AssemblyTitleAttribute=DemoTitle AssemblyProductAttribute=Demo resource=app.ico" "|A|B|"
out=$({ $C -quiet broken.rdproj; echo "rc=$?"; $C -quiet empty.rdproj; echo "rc=$?"; } 2>&1 | tr '\n' '|')
check "CommandLine manifest that cannot be read, and one without resources" "$out [$(ls empty.rdx)]" \
	"プロジェクトファイルを読み込めませんでした。|rc=1|rc=0| [empty.rdx]"
mkdir other
printf '<プロジェクト><リソース><パス 位置="../a.rdr" /></リソース><データ バージョン情報="Executable" /></プロジェクト>' > other/p.rdproj
cp app.ico other/
check "CommandLine project kind and -icon" "$($C -icon app.ico other/p.rdproj; inspect other/p.rdx)" "実行用にコンパイルを開始しました。" \
	"Version=1.0.0.0" "subsystem=2" "resource=app.ico" "|A|"
check "CommandLine project icon named after it" "$(cp app.ico other/p.ico; $C -quiet other/p.rdproj; inspect other/p.rdx)" "resource=p.ico"
check "CommandLine script error" "$($C -quiet bad.rdr 2>&1; echo "rc=$? [$(ls bad.*)]")" \
	"エラー:解釈できない文です: あいうえ(bad.rdr):2行目 3桁目" "コンパイルは異常終了しました。" "rc=1 [bad.rdr]"
printf '※管理者実行\n「A」を表示する\n' > admin.rdr
printf '<プロジェクト 管理者実行="する"><リソース><パス 位置="a.rdr" /></リソース></プロジェクト>' > admin.rdproj
refused="管理者実行プログラムの場合、プログラム()呼出合言葉の指定が必須です|コンパイルは異常終了しました。|rc=1|"
out=$({ $C -quiet admin.rdr; echo "rc=$?"; $C -quiet admin.rdproj; echo "rc=$?"; } 2>&1 | tr '\n' '|')
check "CommandLine admin build refused" "$out [$(ls admin.* | tr '\n' ' ')]" "$refused$refused [admin.rdproj admin.rdr ]"
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
