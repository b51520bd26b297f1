/*
 * Parses command-line arguments into a parser subclass's public fields, then either compresses a
 * folder into an archive or extracts an archive into a folder. The exit code is 0 on success, 2
 * when the zip or unzip call returns false, and 1 when parsing fails or the operation is unknown.
 */
using System;
using Genghis;
using ESRI.ArcGIS.Utilities.Compression;

/// <summary>
/// Field attributes drive parsing: operation, folder and archive are required values, and no-root
/// is an optional flag.
/// </summary>
class BeldaTroCommandLineParser : CommandLineParser
{

	[ValueUsage("The operation to perform. Legal values = zip|unzip", Name = "operation", AlternateName1 = "o", AlternateName2 = "op", MatchPosition = true, Optional = false)]
	public string operation;

	[ValueUsage("The path of the folder to be compressed, or the folder into which the contents of the archive should be extracted.", Name = "folder", AlternateName1 = "f", MatchPosition = true, Optional = false)]
	public string folderPath;

	[ValueUsage("The path of the archive file to be created/extracted.", Name = "archive", AlternateName1 = "a", MatchPosition = true, Optional = false)]
	public string archivePath;

	[FlagUsage("Omit the root folder name from the path of entries in the created archive.", Name = "no-root", Optional = true)]
	public bool omitRootFolder;
}

class Program
{
	static int Main(string[] args)
	{
		var cmdline = new BeldaTroCommandLineParser();
		// When parsing does not succeed, the program exits with 1 before any archive work.
		if (!cmdline.ParseAndContinue(args))
			return 1;

		// Matching is case-sensitive, so "Zip" falls through to the unknown-operation error.
		switch (cmdline.operation)
		{
			case "zip":
				{
					// Only the folder path is trimmed; the archive path is passed as given.
					int rc = (ZipArchive.Zip(cmdline.archivePath, cmdline.folderPath.Trim(), cmdline.omitRootFolder) ? 0 : 2);
					if (rc != 0)
						Console.WriteLine("Error: Zip operation failed.");
					return rc;
				}

			case "unzip":
				{
					int rc = (ZipArchive.Unzip(cmdline.archivePath, cmdline.folderPath.Trim()) ? 0 : 2);
					if (rc != 0)
						Console.WriteLine("Error: Unzip operation failed.");
					return rc;
				}
		}

		// Any operation other than zip or unzip ends here and prints usage.
		Console.WriteLine("Error: Unrecognised operation '{0}'", cmdline.operation);
		Console.WriteLine();
		Console.WriteLine(cmdline.GetUsage());
		return 1;
	}
}
