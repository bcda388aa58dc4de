using static DorbeLio.Tests.TestSupport;

namespace DorbeLio.Tests
{
    public class FileImportTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("elravik-").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        private ImportSettings.Import NewFileImport(params (string Name, string Text)[] files)
        {
            string importPath = Directory.CreateDirectory(Path.Combine(folder, "import")).FullName;
            foreach (var (name, text) in files)
            {
                File.WriteAllText(Path.Combine(importPath, name), text);
            }

            var import = NewImport("Delimited", ";");
            import.FileSettings.ImportPath = importPath;
            import.FileSettings.ArchiveImportPath = Path.Combine(folder, "archive");
            import.FileSettings.FileFilter = "*.csv";
            return import;
        }

        [Fact]
        public void DueFileImportPostsAndArchivesEachFile()
        {
            var import = NewFileImport(("a.csv", "entity;amount\nE1;1.5\nE2;2\n"), ("b.csv", "entity;amount\nE3;7\n"), ("notes.txt", "left alone"));
            var logger = new ListLogger();

            ImportHandler.StartImports(logger, [import]);

            Assert.Equal(["Data sent to Elravik API with response: {\"received\":1}", "Data sent to Elravik API with response: {\"received\":2}"], Responses(logger).Order());
            Assert.Equal(["a.csv", "b.csv"], Directory.GetFiles(import.FileSettings.ArchiveImportPath).Select(Path.GetFileName).Order());
            Assert.Equal(["notes.txt"], Directory.GetFiles(import.FileSettings.ImportPath).Select(Path.GetFileName));
        }

        [Fact]
        public void BadFileStaysAndMissingImportPathIsAnError()
        {
            var import = NewFileImport(("bad.csv", "entity;amount\nE1;1\nE2\n"));
            var logger = new ListLogger();

            new ImportFile().Execute(logger, import);

            string error = Assert.Single(logger.Lines, line => line.StartsWith("Check import script or import file"));
            Assert.Contains("Method exception: ", error);
            Assert.Contains("Row: 3\r\nColumn: 1\r\nContent: 'E2'", error.ReplaceLineEndings("\r\n"));
            Assert.True(File.Exists(Path.Combine(import.FileSettings.ImportPath, "bad.csv")));
            Assert.Empty(Responses(logger));

            import.FileSettings.ImportPath = "";
            new ImportFile().Execute(logger, import);
            Assert.Equal("Import path '' of import Balances does not exist", logger.Lines[^1]);
        }
    }
}
