using System;
using System.Diagnostics;
using System.ComponentModel;

namespace NorreMex {
    class DIFxPrecursor {
        public static int Main(string[] args) {
            Process myProcess = null;
            int rv = 1;

            try {
                myProcess = new Process(); 
                string arch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine).ToLower();
                string dpinstPath = AppDomain.CurrentDomain.BaseDirectory + "dpinst_" + arch + ".exe";
                
                ProcessStartInfo psi = new ProcessStartInfo(dpinstPath);
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardInput = true;
                psi.RedirectStandardError = true;

                myProcess.StartInfo = psi;
                myProcess.Start();
                myProcess.WaitForExit();

                rv = ((myProcess.ExitCode & 0xFFFF0000) == 0) ? 0 : 1;
            } catch (Win32Exception ewin) {
                Console.WriteLine("Win32 Exception：{0}", ewin.ToString());
            } catch (Exception e) {
                // Trap all others
                Console.WriteLine("Exception：{0}", e.ToString());
            } finally {
                myProcess.Close();
                myProcess.Dispose();
                myProcess = null;
            }

            return rv;
        }
    }
}
