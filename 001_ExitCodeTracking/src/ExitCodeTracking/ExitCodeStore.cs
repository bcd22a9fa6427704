/*
 * Stores one integer exit code as text in a file inside the given directory, so one step can
 * record a result and another can read it back. Writes are retried, and reads return null on any
 * failure. IsAcceptableExitCode judges a code without using the file.
 */
using System;
using System.IO;
using System.Threading;
using XU;

namespace ExitCodeTracking
{
    class ExitCodeStore
    {
        private readonly String exitCodeFilePath;

        public ExitCodeStore(String directory)
        {
            this.exitCodeFilePath = Path.Combine(directory, StringTable.ir(0));
        }

        /// <summary>
        /// Exactly three codes count as acceptable, and every other value, negatives included, is
        /// rejected.
        /// </summary>
        public Boolean IsAcceptableExitCode(Int32 exitCode)
        {
            switch (exitCode)
            {
                case 0:
                case 1641:
                case 3010:
                    return true;
            }

            return false;
        }

        public void ReportExitCode(Int32 exitCode)
        {
            // Each report overwrites the file, so only the latest code remains. With 5 retries the
            // write is tried up to 6 times, with a one-second sleep after each of the first 5
            // failures, and the sixth failure is rethrown.
            Retry(() => File.WriteAllText(this.exitCodeFilePath, exitCode.ToString()), TimeSpan.FromSeconds(1), 5);
        }

        public Int32? ReadExitCode()
        {
            try
            {
                var content = File.ReadAllText(this.exitCodeFilePath);

                // A missing file, blank content or non-numeric text all yield null instead of an
                // exception.
                return String.IsNullOrWhiteSpace(content) ? null : Convert.ToInt32(content.Trim());
            }
            catch
            {
                return null;
            }
        }

        private static void Retry(Action action, TimeSpan delay, Int32 retries)
        {
            Int32 attempt = 0;
            while (true)
            {
                try
                {
                    attempt++;
                    action();
                    break;
                }
                catch (Exception)
                {
                    if (attempt <= retries)
                        Thread.Sleep(delay);
                    else
                        throw;
                }
            }
        }
    }
}
