/*
 * Runs beldatro's Main in this process through reflection, captures its console output, and checks
 * its exit codes, its messages and the archives it writes. xUnit makes a new instance for each
 * test, so the constructor builds a fresh temporary tree (data/a.txt holding "hello",
 * data/sub/b.txt holding "world") and Dispose deletes it. Parallel runs are turned off for the
 * whole test assembly because Console.SetOut is process-wide, and concurrent tests would mix their
 * captured output. The tests expect 0 on success, 1 when the arguments or operation do not fit,
 * and 2 when zipping or unzipping fails.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>beldatro's zip and unzip, run through its Main as the command line runs it.</summary>
    public class BeldatroTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format gives each instance its own directory, so no test sees another
        /// test's files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "beldatro-" + Guid.NewGuid().ToString("N"));
        private readonly string _folder;

        public BeldatroTests()
        {
            _folder = Path.Combine(_dir, "data");
            Directory.CreateDirectory(Path.Combine(_folder, "sub"));
            File.WriteAllText(Path.Combine(_folder, "a.txt"), "hello");
            File.WriteAllText(Path.Combine(_folder, "sub", "b.txt"), "world");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string Path_(string name) { return Path.Combine(_dir, name); }

        private static int Run(out string output, params string[] args)
        {
            TextWriter old = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                // The args array is wrapped in an object array because it is Main's single
                // parameter. Passed bare, its elements would be taken as separate parameters. The
                // cast expects Main to return int.
                return (int)typeof(ESRI.ArcGIS.Utilities.Compression.ZipArchive).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restored in finally, so a throwing Main does not leave later tests writing into
                // this writer.
                Console.SetOut(old);
                output = writer.ToString();
            }
        }

        /// <summary>
        /// Names are sorted so the assertions do not depend on the order in which entries were
        /// written. Entry names use forward slashes.
        /// </summary>
        private static string[] Entries(string archive)
        {
            using (var zip = ZipFile.OpenRead(archive))
                return zip.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void ZipWritesEveryFileUnderTheFolderName()
        {
            string output;
            Assert.Equal(0, Run(out output, "zip", _folder, Path_("a.zip")));
            Assert.Equal(new[] { "data/a.txt", "data/sub/b.txt" }, Entries(Path_("a.zip")));
        }

        [Fact]
        public void ZipWithoutRootStartsBelowTheFolder()
        {
            string output;
            Assert.Equal(0, Run(out output, "zip", _folder, Path_("a.zip"), "-no-root"));
            Assert.Equal(new[] { "a.txt", "sub/b.txt" }, Entries(Path_("a.zip")));
        }

        [Fact]
        public void UnzipExtractsEveryEntry()
        {
            string output;
            Run(out output, "zip", _folder, Path_("a.zip"));
            // Unzip takes the same positional order as zip (operation, folder, archive), so the
            // folder here is the extraction target.
            Assert.Equal(0, Run(out output, "unzip", Path_("out"), Path_("a.zip")));
            Assert.Equal("hello", File.ReadAllText(Path_("out/data/a.txt")));
            Assert.Equal("world", File.ReadAllText(Path_("out/data/sub/b.txt")));
        }

        [Fact]
        public void NamedOptionsWorkAsPositionalValues()
        {
            string output;
            // Named options, in any order, fill the same fields as the positional values:
            // -a/-archive, -op/-o, -folder/-f.
            Assert.Equal(0, Run(out output, "-a", Path_("a.zip"), "-op", "zip", "-folder", _folder));
            Assert.Equal(0, Run(out output, "-archive", Path_("a.zip"), "-f", Path_("out"), "-o", "unzip"));
            Assert.True(File.Exists(Path_("out/data/sub/b.txt")));
        }

        [Fact]
        public void MisCasedOperationPrintsUsageAndExitsOne()
        {
            string output;
            // The operation name is matched case-sensitively. The usage text, which lists
            // -no-root, is printed and no archive is created.
            Assert.Equal(1, Run(out output, "ZIP", _folder, Path_("a.zip")));
            Assert.Contains("Error: Unrecognised operation 'ZIP'", output);
            Assert.Contains("-no-root", output);
            Assert.False(File.Exists(Path_("a.zip")));
        }

        [Fact]
        public void FailedZipOrUnzipExitsTwo()
        {
            string output;
            Assert.Equal(2, Run(out output, "zip", Path_("missing"), Path_("a.zip")));
            Assert.Contains("Error: Zip operation failed.", output);
            Assert.Equal(2, Run(out output, "unzip", Path_("out"), Path_("missing.zip")));
            Assert.Contains("Error: Unzip operation failed.", output);
            // A file that exists but is not a zip also counts as a failed unzip.
            File.WriteAllText(Path_("broken.zip"), "not a zip");
            Assert.Equal(2, Run(out output, "unzip", Path_("out"), Path_("broken.zip")));
        }

        /// <summary>
        /// Each case fails while the arguments are parsed, so the relative path "data" is never
        /// touched. The first case lacks the third positional value, the second ends on -a, the
        /// third names an unknown option and the fourth has one positional value too many.
        /// </summary>
        [Theory]
        [InlineData("Error: Missing required value 'archive'.", "zip", "data")]
        [InlineData("Error: Missing value for option '-a'.", "zip", "data", "-a")]
        [InlineData("Error: Unknown option '-bogus'.", "zip", "data", "x.zip", "-bogus")]
        [InlineData("Error: Unexpected argument 'extra'.", "zip", "data", "x.zip", "extra")]
        public void ArgumentsThatDoNotFitPrintTheReasonAndUsage(string reason, params string[] args)
        {
            string output;
            Assert.Equal(1, Run(out output, args));
            Assert.Contains(reason, output);
            Assert.Contains("Usage:", output);
        }
    }
}
