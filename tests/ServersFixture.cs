using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using VzClientSDKDemo.Untils;
using Xunit;

namespace VzClientSDKDemo.Tests
{
    /// <summary>
    /// Starts stubs/Servers on a fresh data folder, connects the seed's shop, and stops the
    /// servers after the tests. The tests share the settings, so they run one at a time.
    /// </summary>
    public class ServersFixture : IDisposable
    {
        public static string DataDir;

        private readonly Process servers;

        public ServersFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "GYUntil.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            string project = Path.Combine(root, "stubs", "Servers");
            Process.Start(new ProcessStartInfo("dotnet", "build \"" + project + "\" -c Debug") { UseShellExecute = false }).WaitForExit();
            DataDir = Path.Combine(Path.GetTempPath(), "gyuntil-" + Guid.NewGuid().ToString("N"));
            string dll = Path.Combine(project, "bin", "Debug", "net10.0", "Servers.dll");
            servers = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" \"" + DataDir + "\"") { UseShellExecute = false });
            foreach (int port in new[] { 1433, 8090 })
            {
                WaitFor(() =>
                {
                    Assert.False(servers.HasExited, "stubs/Servers stopped");
                    try
                    {
                        using (new TcpClient("127.0.0.1", port)) return true;
                    }
                    catch (SocketException)
                    {
                        return false;
                    }
                });
            }
            new GYUntil().databaseStr("DEMO01");
        }

        public void Dispose()
        {
            servers.Kill();
            servers.WaitForExit();
            Directory.Delete(DataDir, true);
        }

        /// <summary>Waits up to 30 seconds for the condition, as background work finishes.</summary>
        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        /// <summary>The first result table of sql on the shop database.</summary>
        public static DataTable Shop(string sql)
        {
            return new GYUntil().SearchSqlWithDataTable(sql, GYUntil.GetMyCon()).Tables[0];
        }

        /// <summary>Sets a setting for one call and puts it back afterwards.</summary>
        public static void WithSetting(string key, string value, Action action)
        {
            string old = ConfigHelper.GetAppConfig(key);
            ConfigHelper.UpdateAppConfig(key, value);
            try
            {
                action();
            }
            finally
            {
                ConfigHelper.UpdateAppConfig(key, old);
            }
        }
    }

    [CollectionDefinition("servers")]
    public class ServersCollection : ICollectionFixture<ServersFixture>
    {
    }
}
