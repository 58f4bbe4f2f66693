/*
 * Acts as an updater that receives four command-line arguments, stops the running main executable,
 * extracts an update archive into a folder and then starts the main executable again. OnStartup
 * calls KillMainExe first and DeCompressionZip second, and it launches the executable only when
 * extraction returns true. DeCompressionZip checks each file entry with IsInsideFolder before
 * writing it. Errors are shown in message boxes rather than rethrown, and the application shuts
 * itself down whether or not the update succeeded.
 */
using System;
using System.Windows;
using System.IO;
using System.Diagnostics;
using ICSharpCode.SharpZipLib.Zip;

namespace LiveUpdate
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // e.Args 는 path string
            // 0번은 zip 위치 
            // 1번은 압축풀기 위치 
            // 2번은 실행exe모듈이름
            // 3번은 실해할 메인exe위치

            string zipPath = e.Args[0];
            // With fewer than four arguments this indexing throws before any process is killed or
            // any file is extracted.
            string zipDestPath = e.Args[1];
            string exeModuleName = e.Args[2];
            string exeFilePath = e.Args[3];

            // Stopping the process comes before extraction, so the executable is no longer running
            // when its files are replaced.
            KillMainExe(exeModuleName);

            if (DeCompressionZip(zipPath, zipDestPath))
            {
                //압축푼 파일 실행
                ProcessStartInfo psi = new ProcessStartInfo(exeFilePath);
                Process.Start(psi);
            }


            //라이브 업데이트 종료  
            App.Current.Shutdown();

        }



        private static void KillMainExe(string moduleName)
        {
            // GetProcessesByName takes a name without its extension, so "Main.exe" is looked up as
            // "Main".
            Process[] ps = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(moduleName));

            foreach (Process p in ps)
            {
                try
                {
                    // This is an exact, case-sensitive match on the module name. Reading
                    // MainModule can throw for a process that cannot be inspected, and the catch
                    // below keeps the loop running for the remaining processes.
                    if (string.Equals(p.MainModule.ModuleName, moduleName))
                    {
                        p.Kill();
                        MessageBox.Show("Find Main Exe, Kill");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }


        //압축풀기 함수 
        //file 경로와 풀곤 파일 저장하 경로 
        public static bool DeCompressionZip(string zipPath, string destFolder)
        {
            bool success = true;

            FileStream fileStreamObj = null;
            
            try
            {
                //압축 파일 경로
                ZipInputStream zipStream = new ZipInputStream(File.OpenRead(zipPath));

                //압축풀기 엔트리
                ZipEntry theEntry = zipStream.GetNextEntry();

                // The destination folder is created even when the archive holds no file entries.
                Directory.CreateDirectory(destFolder);

                while (theEntry != null)
                {
                    // Directory entries are skipped, because the loop below builds each file's
                    // parent folders from its own path.
                    if (theEntry.IsFile == true)
                    {
                        string entryName = theEntry.Name;
                        string fileName = Path.Combine(destFolder, theEntry.Name);

                        // If destFolder is C:\app, the entry "..\x.dll" resolves to C:\x.dll,
                        // which is outside "C:\app\". Extraction then stops with false, and any
                        // entries written before it stay on disk.
                        if (!IsInsideFolder(destFolder, fileName))
                        {
                            throw new IOException("Invalid entry path: " + entryName);
                        }

                        string[] name = entryName.Split('\\', '/');


                        if (name.Length > 1)
                        {
                            // For the entry "bin/sub/a.dll" this loop creates destFolder\bin and
                            // then destFolder\bin\sub.
                            for (int i = 0; i < name.Length - 1; i++)
                            {
                                string temps = destFolder;
                                for (int j = 0; j < i; j++)
                                {
                                    temps = temps + "\\" + name[j];
                                }
                                Directory.CreateDirectory(temps + "\\" + name[i]);
                            }
                        }
                        // OpenOrCreate does not truncate an existing file, so deleting it first
                        // keeps old bytes from remaining after a shorter new file.
                        if (File.Exists(fileName))
                        {
                            File.Delete(fileName);
                        }

                        fileStreamObj = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write);

                        while (true)
                        {
                            byte[] buffer = new byte[1024];
                            // A read of zero marks the end of the current entry's data, not of the
                            // whole archive.
                            int bytesRead = zipStream.Read(buffer, 0, buffer.Length);

                            if (bytesRead > 0)
                            {
                                fileStreamObj.Write(buffer, 0, bytesRead);
                            }
                            else
                            {
                                break;
                            }
                        }

                        fileStreamObj.Flush();
                        fileStreamObj.Close();

                    }

                    theEntry = zipStream.GetNextEntry();
                }
            }
            catch (Exception ex)
            {

                // Closes a partly written file when an entry fails partway through.
                if (fileStreamObj != null)
                {
                    fileStreamObj.Close();
                }

                success = false;
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder);
            // The trailing separator keeps a sibling folder such as C:\app2 from matching the root
            // C:\app.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
