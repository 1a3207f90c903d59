/*
 * Reads two XML rule files under the application directory, copies the resources they list to
 * their target paths, then renames each rule file with a _bak suffix. ExecuteRelyRevert handles
 * CommonModule/ModuleRelyVer.xml, where each SourceRes Name is a file or folder relative to appDir
 * that is copied to every TargetPath child, and then always calls RevertSkins, which copies PNGs
 * from same_skin as listed in SkinPngCopyRule.xml. Folder sources go through CopyFolderToFolder,
 * which uses the recursive GetFileList and GetDirList helpers to recreate the tree and overwrite
 * files. Failures are swallowed per copy, so one bad entry does not stop the rest.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.IO;

namespace Syromex.RelyRevertHelper
{
    public class RevertRely
    {
        #region tool
        /// <summary>
        /// Appends every file in dir and, recursively, in all its subdirectories to the
        /// caller-supplied fileList.
        /// </summary>
        private static void GetFileList(DirectoryInfo dir, List<FileInfo> fileList)
        {

            fileList.AddRange(dir.GetFiles());
            foreach (DirectoryInfo d in dir.GetDirectories())
            {
                GetFileList(d, fileList);
            }
        }
        /// <summary>
        /// Appends subdirectories at every depth, each level's entries added before descending into
        /// them; dir itself is not added.
        /// </summary>
        private static void GetDirList(DirectoryInfo dir, List<DirectoryInfo> dirList)
        {
            dirList.AddRange(dir.GetDirectories());
            foreach (DirectoryInfo d in dir.GetDirectories())
            {
                GetDirList(d, dirList);
            }
        }


        /// <summary>
        /// Target paths come from substituting destDir for the sourceDir text in each full path,
        /// e.g. C:\App\Lib\x\a.dll with sourceDir C:\App\Lib and destDir C:\App\bin\Lib becomes
        /// C:\App\bin\Lib\x\a.dll.
        /// </summary>
        private static void CopyFolderToFolder(string sourceDir, string destDir)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDir);
            List<FileInfo> fileList = new List<FileInfo>();
            GetFileList(dir, fileList);
            List<DirectoryInfo> dirList = new List<DirectoryInfo>();
            GetDirList(dir, dirList);
            string sourcefileName, targetfileName;

            // Directories are created first so each file copy below has an existing parent folder.
            foreach (DirectoryInfo d in dirList)
            {
                sourcefileName = d.FullName;
                targetfileName = sourcefileName.Replace(sourceDir, destDir);
                if (!Directory.Exists(targetfileName))
                {
                    Directory.CreateDirectory(targetfileName);
                }
            }


            foreach (FileInfo file in fileList)
            {
                sourcefileName = file.FullName;
                targetfileName = sourcefileName.Replace(sourceDir, destDir);

                try
                {
                    // Existing targets are overwritten; a failing copy is skipped and the loop
                    // moves on to the next file.
                    File.Copy(sourcefileName, targetfileName, true);
                }
                catch (Exception)
                {
                   
                }
            }
        } 
        #endregion
        
        public static void ExecuteRelyRevert(string appDir)
        {
            string xmlName = "ModuleRelyVer.xml";
            string commonModuleDir = Path.Combine(appDir, "CommonModule");
            string relyXmlPath = Path.Combine(commonModuleDir, xmlName);
            if (File.Exists(relyXmlPath))
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the rule file are not
                // fetched while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(relyXmlPath);
                // Only direct SourceRes children of the root element are read; entries with an
                // empty or missing Name attribute are ignored.
                XmlNodeList sourceRoots = xmlDoc.DocumentElement.SelectNodes("SourceRes");
                foreach (XmlElement sourceRoot in sourceRoots)
                {
                    string folderName = sourceRoot.GetAttribute("Name");
                    if (!string.IsNullOrEmpty(folderName))
                    {
                        XmlNodeList targetPathNodes = sourceRoot.SelectNodes("TargetPath");
                        foreach (XmlElement targetPathNode in targetPathNodes)
                        {
                            try
                            {
                                string sourceDir = Path.Combine(appDir, folderName);
                                // TargetPath text is trimmed and combined with appDir, e.g. C:\App
                                // and " bin\Lib " give C:\App\bin\Lib; an absolute TargetPath
                                // replaces appDir under Path.Combine.
                                string targetDir = Path.Combine(appDir, targetPathNode.InnerText.Trim());
                                string targetParentDir = Path.GetDirectoryName(targetDir);
                                
                                if (!Directory.Exists(targetParentDir))
                                {
                                    Directory.CreateDirectory(targetParentDir);
                                }

                                // A Name that resolves to an existing file is copied with
                                // overwrite; anything else is treated as a folder to mirror.
                                if (File.Exists(sourceDir))
                                {
                                    File.Copy(sourceDir, targetDir, true);
                                }
                                else
                                {

                                    if (!Directory.Exists(targetDir))
                                    {
                                        Directory.CreateDirectory(targetDir);
                                    }
                                    CopyFolderToFolder(sourceDir, targetDir);
                                }

                            }
                            catch (Exception)
                            {
                               
                            }

                        }
                    }
                }


              
                // Renaming the rule file to *_bak, after deleting any earlier backup, means a
                // later run finds no rule file and skips this section; this happens even when some
                // copies failed.
                try
                {
                    string newName = relyXmlPath + "_bak";
                    if (File.Exists(newName))
                    {
                        File.Delete(newName);
                    }
                    File.Move(relyXmlPath, newName);
                }
                catch (Exception)
                {
                    
                }
            }
            // Skins are processed whether or not ModuleRelyVer.xml existed.
            RevertSkins(appDir);
        }

        private static void RevertSkins(string appDir)
        {
            string xmlName = "SkinPngCopyRule.xml";
            string skinXmlPath = Path.Combine(appDir, xmlName);
            if (File.Exists(skinXmlPath))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(skinXmlPath);
                XmlNodeList sourceRoots = xmlDoc.DocumentElement.SelectNodes("SourcePng");
                foreach (XmlElement sourceRoot in sourceRoots)
                {
                    string pngName = sourceRoot.GetAttribute("Name");
                    if (!string.IsNullOrEmpty(pngName))
                    {
                        XmlNodeList targetPathNodes = sourceRoot.SelectNodes("TargetPath");
                        foreach (XmlElement targetPathNode in targetPathNodes)
                        {
                            try
                            {
                                // Source PNGs always come from the same_skin folder under appDir,
                                // while targets are relative to appDir itself.
                                string sourcePngPath = Path.Combine(Path.Combine(appDir, "same_skin"), pngName);
                                string targetPngPath = Path.Combine(appDir, targetPathNode.InnerText.Trim());
                                string targetParentDir = Path.GetDirectoryName(targetPngPath);

                                if (!Directory.Exists(targetParentDir))
                                {
                                    Directory.CreateDirectory(targetParentDir);
                                }
                                // Without the overwrite flag an existing target makes Copy throw;
                                // the catch swallows it, so that target keeps its current content.
                                File.Copy(sourcePngPath, targetPngPath);
                                

                            }
                            catch (Exception)
                            {

                            }

                        }
                    }
                }



                // Same backup rename as for the module rules, so this rule file is also applied
                // only once.
                try
                {
                    string newName = skinXmlPath + "_bak";
                    if (File.Exists(newName))
                    {
                        File.Delete(newName);
                    }
                    File.Move(skinXmlPath, newName);
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
