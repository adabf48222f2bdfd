using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SelmeTro;
using Xunit;

namespace SelmeTro.Tests
{
    public class StartTests
    {
        [Fact]
        public void BothShippedLanguageDictionariesHoldEveryKeyTheSourcesLookUp()
        {
            // tests/bin/<Configuration>/net10.0/ -> the repo root and the program's output folder
            string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
            // baseDir is tests/bin/<Configuration>/net10.0, so the parent's folder name is the
            // configuration, and the program's output is read from the same configuration.
            string configuration = Path.GetFileName(Path.GetDirectoryName(baseDir));
            string root = baseDir;
            // Walks up from the test output until an ancestor holds src/SelmeTro.csproj. If none
            // does, GetDirectoryName ends at null and Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "src", "SelmeTro.csproj")))
            {
                root = Path.GetDirectoryName(root);
            }
            string src = Path.Combine(root, "src");
            string programDir = Path.Combine(src, "bin", configuration, "net48");

            var sources = Directory.EnumerateFiles(src, "*.*", SearchOption.AllDirectories)
                .Where(f => (f.EndsWith(".cs") || f.EndsWith(".xaml")) && !Regex.IsMatch(f, @"/(bin|obj|language)/"))
                .ToDictionary(f => f, File.ReadAllText);
            Func<string, IEnumerable<string>> definedKeys = text => Regex.Matches(text, "x:Key=\"([^\"]+)\"").Select(m => m.Groups[1].Value);
            var appKeys = definedKeys(sources[Path.Combine(src, "App.xaml")]).ToHashSet();
            var xamlKeys = sources.Where(s => s.Key.EndsWith(".xaml")).SelectMany(s => definedKeys(s.Value)).ToHashSet();

            var wanted = new HashSet<string>();
            foreach (var s in sources)
            {
                if (s.Key.EndsWith(".cs"))
                {
                    // A literal FindResource key counts as wanted unless some .xaml file defines
                    // it.
                    wanted.UnionWith(Regex.Matches(s.Value, "FindResource\\(\"([^\"]+)\"\\)").Select(m => m.Groups[1].Value).Where(k => !xamlKeys.Contains(k)));
                }
                else
                {
                    var own = definedKeys(s.Value).ToHashSet();
                    // A markup reference counts unless its own file or App.xaml defines it. Keys
                    // from other .xaml files still count. Keys with spaces or braces never match.
                    wanted.UnionWith(Regex.Matches(s.Value, @"\{(?:Dynamic|Static)Resource\s+([^\s{}]+)\}").Select(m => m.Groups[1].Value).Where(k => !own.Contains(k) && !appKeys.Contains(k)));
                }
            }
            // Table headers and messages in these XmlOperation arrays are looked up as keys too.
            wanted.UnionWith(XmlOperation.strExcelSysLogTableH.Concat(XmlOperation.strExcelTimingTerminalTableH)
                .Concat(XmlOperation.strExcelTimingTuneTableH).Concat(XmlOperation.strExcelTimingContextTableH).Concat(XmlOperation.strMsg));
            // Guards the scan itself: if the patterns stopped matching, an empty set would pass
            // trivially.
            Assert.True(wanted.Count > 300);

            // The files named by Settings.clanguage / elanguage (relative to the program folder), as ComLanguage loads them
            object settings = typeof(XmlOperation).Assembly.GetType("SelmeTro.Properties.Settings").GetProperty("Default").GetValue(null);
            foreach (string name in new[] { "clanguage", "elanguage" })
            {
                // The setting may use backslashes; they become '/' so the path resolves on Linux.
                string file = Path.Combine(programDir, ((string)settings.GetType().GetProperty(name).GetValue(settings)).Replace('\\', '/'));
                XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
                var keys = XDocument.Load(file).Root.Elements().Select(e => (string)e.Attribute(x + "Key")).ToHashSet();
                // On failure, the missing keys are listed sorted, each prefixed with the setting
                // name.
                Assert.Empty(wanted.Where(k => !keys.Contains(k)).OrderBy(k => k).Select(k => name + ": " + k));
            }
        }
    }
}
