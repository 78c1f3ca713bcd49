/*
 * Runs the AndroidHost program as a child process and talks to it line by line: Do writes a
 * command and waits for the prompt that follows its answer. A background thread copies stdout into
 * a shared buffer and counts prompts, a "> " at the start of a line; Await blocks on that buffer
 * until the wanted count is reached, then returns and clears what has gathered. WaitFor polls
 * Screen until a condition holds. Dispose asks the program to quit and kills it if it does not.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace PelvoTia.Tests.Phone
{
    /// <summary>
    /// The program as the README starts it (stubs/AndroidHost), with a fresh data folder and the device search on
    /// loopback, driven by its typed lines.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();
        private int prompts;

        public string DataFolder { get; } = Directory.CreateTempSubdirectory("pelvotia").FullName;

        public Phone(string locale = "en-US", string dataFolder = null)
        {
            // An explicit folder lets a new Phone reopen an earlier one's files.
            DataFolder = dataFolder ?? DataFolder;
            var start = new ProcessStartInfo("dotnet", "\"" + typeof(AndroidHost.Program).Assembly.Location + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.Environment["PELVOTIA_DATA"] = DataFolder;
            start.Environment["PELVOTIA_LOCALE"] = locale;
            start.Environment["CASSY_DISCOVER_ADDRESS"] = "127.0.0.1";
            process = Process.Start(start);
            new Thread(ReadOutput) { IsBackground = true }.Start();
            // Blocks until the first prompt, so commands are sent only once the program is ready;
            // its start-up text is dropped.
            Await(1);
        }

        private void ReadOutput()
        {
            int c;
            while ((c = process.StandardOutput.Read()) >= 0)
            {
                lock (output)
                {
                    output.Append((char)c);
                    int n = output.Length;
                    // Counts "> " only at the very start or right after a newline, so a " > "
                    // inside a line is not taken for a prompt.
                    if (c == ' ' && n >= 2 && output[n - 2] == '>' && (n == 2 || output[n - 3] == '\n'))
                    {
                        prompts++;
                        Monitor.PulseAll(output);
                    }
                }
            }
            lock (output)
            {
                // At end of output, MaxValue releases every waiter at once instead of letting it
                // time out.
                prompts = int.MaxValue;
                Monitor.PulseAll(output);
            }
        }

        private string Await(int count)
        {
            lock (output)
            {
                while (prompts < count)
                    if (!Monitor.Wait(output, 60000))
                        throw new TimeoutException("the phone does not answer: " + output);
                string text = output.ToString();
                output.Clear();
                return text.EndsWith("> ") ? text.Substring(0, text.Length - 2) : text;
            }
        }

        /// <summary>
        /// Types one line and returns what the phone answers.
        /// </summary>
        public string Do(string line)
        {
            int count;
            // Read before writing, so a prompt arriving right after the line is sent still counts
            // as the awaited one.
            lock (output)
                count = prompts + 1;
            process.StandardInput.WriteLine(line);
            return Await(count);
        }

        public string Screen() => Do("screen");

        /// <summary>
        /// The screen once it shows what the condition looks for, or null after the timeout.
        /// </summary>
        public string WaitFor(Func<string, bool> condition, int timeoutMs = 15000)
        {
            // Checks at least once, then every 250 ms; null on timeout, which callers assert
            // against.
            var watch = Stopwatch.StartNew();
            do
            {
                string screen = Screen();
                if (condition(screen))
                    return screen;
                Thread.Sleep(250);
            } while (watch.ElapsedMilliseconds < timeoutMs);
            return null;
        }

        public string WaitFor(string text, int timeoutMs = 15000) => WaitFor(s => s.Contains(text), timeoutMs);

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.StandardInput.WriteLine("quit");
                // After 10 s the whole process tree is killed.
                if (!process.WaitForExit(10000))
                    process.Kill(true);
            }
        }
    }
}
