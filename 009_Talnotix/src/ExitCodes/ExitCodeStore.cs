/*
 * Keeps an integer exit code as text in a file named by Configuration.ExitCodeFileName inside the
 * given directory, and reads it back; MainWindow polls ReadExitCode once a second. Writes are
 * retried on failure, while reads turn any failure into null.
 */
using System;
using System.IO;
using System.Threading;
using Talnotix.Drive.Setup.Updater.UI;

namespace ExitCodes
{
    internal class ExitCodeStore
    {
        private readonly string exitCodeFilePath;

        public ExitCodeStore(string directory)
        {
            exitCodeFilePath = Path.Combine(directory, Configuration.ExitCodeFileName);
        }

        /// <summary>
        /// Only 0, 1641 and 3010 count; MainWindow offers a restart for these and shows an error
        /// for every other code.
        /// </summary>
        public bool IsRestartCode(int exitCode)
        {
            switch (exitCode)
            {
                case 0:
                case 1641:
                case 3010:
                    return true;

                default:
                    return false;
            }
        }

        public void WriteExitCode(int exitCode)
        {
            Retry(() => { File.WriteAllText(exitCodeFilePath, exitCode.ToString()); }, TimeSpan.FromSeconds(1), 5);
        }

        /// <summary>
        /// Yields null while the file is missing, unreadable, blank or not a valid integer, so a
        /// poll made before the write simply tries again later.
        /// </summary>
        public int? ReadExitCode()
        {
            try
            {
                string content = File.ReadAllText(exitCodeFilePath);
                if (!string.IsNullOrWhiteSpace(content))
                {
                    return Convert.ToInt32(content.Trim());
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// With maxRetries 5 the action runs up to six times: each of the first five failures
        /// sleeps for delay, and the sixth failure rethrows.
        /// </summary>
        private static void Retry(Action action, TimeSpan delay, int maxRetries)
        {
            int attempts = 0;
            while (true)
            {
                try
                {
                    attempts++;
                    action();
                    break;
                }
                catch (Exception)
                {
                    if (attempts <= maxRetries)
                    {
                        Thread.Sleep(delay);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }
    }
}
