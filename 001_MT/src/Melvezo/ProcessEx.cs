using System.Diagnostics;

namespace Melvezo
{
    public class ProcessEx
    {
        public ProcessEx()
        {
        }

        /// <summary>
        /// Find the process by exePath.
        /// exePath must be full path string that includes the file name. ex c:\windows\system32\AUDIODG.EXE
        /// </summary>
        /// <param name="exePath"></param>
        /// <returns></returns>
        public static Process FindByExePath(string exePath)
        {
            // Returns the first process whose main module path matches, ignoring case.
            var 프로세스목록 = Process.GetProcesses();
            foreach (var 프로세스 in 프로세스목록)
            {
                try
                {
                    // Reading MainModule can throw for processes that cannot be inspected, or for
                    // processes that exit during the scan. Those processes are skipped.
                    if (프로세스.MainModule == null)
                        continue;
                    
                    if (프로세스.MainModule.FileName.IgnoreCaseEqual(exePath))
                        return 프로세스;
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
                catch (System.InvalidOperationException)
                {
                }
            }
            return null;
        }
    }
}
