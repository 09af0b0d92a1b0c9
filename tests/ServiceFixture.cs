/*
 * Starts the e-invoice service stand-in on the port of App.config with a fresh state folder, and
 * runs the real SignInvoice.exe as a user does, pressing keys in its windows with xdotool. The
 * test command gives the tests a HOME of their own with a test certificate in Mono's store.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Newtonsoft.Json;
using SignInvoice.Common;
using Xunit;

namespace SignInvoice.Tests
{
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture> { }

    public sealed class ServiceFixture : IDisposable
    {
        // The starts of the window titles as xdotool matches them: Mono also writes the UTF-8
        // titles into the Latin-1 WM_NAME, so a letter outside ASCII is matched as a few
        // characters, and some of those end the match.
        public const string Picker = "^Ch.{1,6}n thi";
        public const string Message = "^H.{1,4}a ";

        public static readonly string Root = FindRoot();
        public static readonly string AppFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NewInvoiceSignInvoice");
        public readonly string State = Path.Combine(Path.GetTempPath(), "signinvoice-tests-" + Guid.NewGuid().ToString("N"));
        public readonly X509Certificate2 Certificate;
        private readonly Process server;
        private bool vendorReleaseSigned;

        public ServiceFixture()
        {
            var port = new Uri(AppConfig.Instance.ApiBaseUri).Port;
            Assert.False(Listening(port), $"Port {port} of the service stand-in is taken");
            server = Process.Start(new ProcessStartInfo("python3", $"\"{Root}/stubs/api/server.py\" --port {port} --state \"{State}\"") { UseShellExecute = false });
            var until = DateTime.Now.AddSeconds(30);
            while (!Listening(port))
            {
                Assert.True(DateTime.Now < until, "The service stand-in did not start");
                Thread.Sleep(200);
            }
            var store = new X509Store("my");
            store.Open(OpenFlags.ReadOnly);
            Certificate = store.Certificates.Cast<X509Certificate2>().First(c => c.HasPrivateKey);
        }

        /// <summary>
        /// Runs SignInvoice.exe with the release info; for each window name in turn, waits for it
        /// and presses the key that follows it. Fails when a window or the end does not come.
        /// </summary>
        public void RunProgram(string releaseInfo, params string[] windowsAndKeys)
        {
            var start = new ProcessStartInfo("mono", $"\"{Root}/src/bin/Debug/net48/SignInvoice.exe\" \"{releaseInfo.Replace("\"", "\\\"")}\"") { UseShellExecute = false };
            start.EnvironmentVariables["PATH"] = $"{Root}/stubs/bin:{Environment.GetEnvironmentVariable("PATH")}";
            start.EnvironmentVariables["EXPLORER_LOG"] = Path.Combine(State, "explorer.log");
            using (var program = Process.Start(start))
            {
                try
                {
                    for (var i = 0; i < windowsAndKeys.Length; i += 2)
                    {
                        var until = DateTime.Now.AddSeconds(60);
                        while (Xdotool($"search --onlyvisible --name \"{windowsAndKeys[i]}\"") == "")
                        {
                            Assert.False(program.HasExited, $"SignInvoice ended before showing {windowsAndKeys[i]}");
                            Assert.True(DateTime.Now < until, $"SignInvoice did not show {windowsAndKeys[i]}");
                            Thread.Sleep(300);
                        }
                        Thread.Sleep(500);
                        Xdotool("key " + windowsAndKeys[i + 1]);
                    }
                    Assert.True(program.WaitForExit(60000), "SignInvoice did not end");
                }
                finally
                {
                    if (!program.HasExited) program.Kill();
                }
            }
        }

        /// <summary>
        /// Signs release 1 of the vendor company, which opens the signed invoices, once for the
        /// tests that look at its outcome.
        /// </summary>
        public void SignVendorRelease()
        {
            if (vendorReleaseSigned) return;
            RunProgram("{\"token\":\"TOKEN-VENDOR\",\"releaseId\":1,\"isClientSign\":false}", Picker, "Return", Message, "Return");
            vendorReleaseSigned = true;
        }

        public T Read<T>(params string[] path)
        {
            var file = Path.Combine(new[] { State }.Concat(path).ToArray());
            return File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file)) : default(T);
        }

        private static bool Listening(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static string Xdotool(string arguments)
        {
            using (var xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                var output = xdotool.StandardOutput.ReadToEnd();
                xdotool.WaitForExit();
                return output.Trim();
            }
        }

        private static string FindRoot()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "SignInvoice.sln")))
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            return folder;
        }

        public void Dispose()
        {
            server.Kill();
        }
    }
}
