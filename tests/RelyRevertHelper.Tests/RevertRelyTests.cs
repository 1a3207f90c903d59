/*
 * Tests RevertRely.ExecuteRelyRevert against a throwaway application folder under the temp path.
 * Each test writes source files and a rule XML through helpers that resolve paths against appDir,
 * runs the revert once, then checks the copied targets and that the rule file was renamed with a
 * _bak suffix. xUnit builds a new instance for every test, so each test gets its own folder, and
 * Dispose removes it.
 */
using System;
using System.IO;
using Xunit;

namespace Syromex.RelyRevertHelper.Tests
{
    public class RevertRelyTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format is 32 hex digits with no hyphens, so concurrent or repeated runs
        /// never share a folder.
        /// </summary>
        private readonly string appDir = Path.Combine(Path.GetTempPath(), "rely-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The recursive delete clears everything the revert created, including targets outside
            // the source folders.
            Directory.Delete(appDir, true);
        }

        private void Write(string relativePath, string text)
        {
            string path = Path.Combine(appDir, relativePath);
            // Creating the parent chain first lets one call write deeply nested paths such as
            // Res/sub/deep/b.txt.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private string Read(string relativePath)
        {
            return File.ReadAllText(Path.Combine(appDir, relativePath));
        }

        private bool Exists(string relativePath)
        {
            return File.Exists(Path.Combine(appDir, relativePath));
        }

        [Fact]
        public void ResourceRulesCopyFoldersAndFilesOverwritingTargets()
        {
            Write("Res/a.txt", "a");
            Write("Res/sub/deep/b.txt", "b");
            // An empty subfolder checks that folder structure is copied even when it holds no
            // files.
            Directory.CreateDirectory(Path.Combine(appDir, "Res/empty"));
            Write("one.dll", "new");
            Write("Out1/a.txt", "old");
            Write("Lib/one.dll", "old");
            // The padded "\n  Out1  \n" target expects whitespace to be trimmed, and the existing
            // Out1/a.txt and Lib/one.dll must be overwritten.
            Write("CommonModule/ModuleRelyVer.xml",
                "<Rules><SourceRes Name=\"Res\"><TargetPath>\n  Out1  \n</TargetPath><TargetPath>Out2</TargetPath></SourceRes>" +
                "<SourceRes Name=\"one.dll\"><TargetPath>Lib/one.dll</TargetPath><TargetPath>New/sub/one.dll</TargetPath></SourceRes></Rules>");

            RevertRely.ExecuteRelyRevert(appDir);

            foreach (string target in new[] { "Out1", "Out2" })
            {
                Assert.Equal("a", Read(target + "/a.txt"));
                Assert.Equal("b", Read(target + "/sub/deep/b.txt"));
                Assert.True(Directory.Exists(Path.Combine(appDir, target, "empty")));
            }
            Assert.Equal("new", Read("Lib/one.dll"));
            Assert.Equal("new", Read("New/sub/one.dll"));
            Assert.False(Exists("CommonModule/ModuleRelyVer.xml"));
            Assert.True(Exists("CommonModule/ModuleRelyVer.xml_bak"));
        }

        [Fact]
        public void SkinRulesCopyWithoutOverwritingEvenWithoutResourceRules()
        {
            Write("same_skin/btn.png", "png");
            Write("Skins/kept.png", "old");
            // Skin sources come from same_skin; Skins/kept.png already exists, so it tests the
            // no-overwrite rule, and no ModuleRelyVer.xml is written.
            Write("SkinPngCopyRule.xml",
                "<Rules><SourcePng Name=\"btn.png\"><TargetPath> Skins/blue/btn.png </TargetPath><TargetPath>Skins/kept.png</TargetPath></SourcePng></Rules>");

            RevertRely.ExecuteRelyRevert(appDir);

            Assert.Equal("png", Read("Skins/blue/btn.png"));
            Assert.Equal("old", Read("Skins/kept.png"));
            Assert.False(Exists("SkinPngCopyRule.xml"));
            Assert.True(Exists("SkinPngCopyRule.xml_bak"));
        }

        [Fact]
        public void EmptyAndMissingNamesAreSkippedAndOlderBackupReplaced()
        {
            Write("one.dll", "new");
            Write("same_skin/btn.png", "png");
            // A stale backup is present, so the check below confirms it was replaced by the
            // current rule file's content.
            Write("CommonModule/ModuleRelyVer.xml_bak", "older");
            Write("CommonModule/ModuleRelyVer.xml",
                "<Rules><SourceRes Name=\"\"><TargetPath>Empty</TargetPath></SourceRes>" +
                "<SourceRes Name=\"Missing\"><TargetPath>Gone</TargetPath></SourceRes>" +
                "<SourceRes Name=\"one.dll\"><TargetPath>Lib/one.dll</TargetPath></SourceRes></Rules>");
            Write("SkinPngCopyRule.xml",
                "<Rules><SourcePng Name=\"none.png\"><TargetPath>Skins/none.png</TargetPath></SourcePng>" +
                "<SourcePng Name=\"btn.png\"><TargetPath>Skins/btn.png</TargetPath></SourcePng></Rules>");

            RevertRely.ExecuteRelyRevert(appDir);

            // An empty Name must yield no target, and the missing source must not stop the later
            // one.dll rule.
            Assert.False(Directory.Exists(Path.Combine(appDir, "Empty")));
            Assert.Equal("new", Read("Lib/one.dll"));
            Assert.False(Exists("Skins/none.png"));
            Assert.Equal("png", Read("Skins/btn.png"));
            Assert.Contains("one.dll", Read("CommonModule/ModuleRelyVer.xml_bak"));
        }
    }
}
