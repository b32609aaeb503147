using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Welvera.WSClient;
using Xunit;

namespace Welvera.Tests
{
    /// <summary>
    /// The server stand-in in this process on 127.0.0.1:8080 and clients of its seeded user.
    /// </summary>
    internal static class TestServer
    {
        public const string User = "welvera@localhost", Password = "welvera-test";

        /// <summary>Another run may hold the port for a moment: waits for it rather than change it.</summary>
        public static void Start(WelveraServer.WelveraServer server)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    server.Start(8080);
                    break;
                }
                catch (Exception) when (attempt < 90)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        private static readonly FieldInfo page = typeof(WebSocketClient).GetField("page", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// The client has cached both pages of the 120 seeded files: it asks for the next page once
        /// a page is cached, and the third is empty.
        /// </summary>
        public static bool Synchronized(WebSocketClient client)
        {
            return (int)page.GetValue(client) == 3;
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            for (int i = 0; i < 300 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition(), what);
        }

        /// <summary>A connected client (kept in clients); with stored credentials it logs in on the server's greeting.</summary>
        public static WebSocketClient Connect(bool storedCredentials, List<WebSocketClient> clients)
        {
            Program.preferences.username = storedCredentials ? User : null;
            Program.preferences.password = storedCredentials ? Password : null;
            WebSocketClient client = new WebSocketClient(Program.preferences.wsUrl);
            clients.Add(client);
            client.connect();
            WaitFor(client.isAlive, "connected");
            if (storedCredentials)
            {
                Assert.True(client.loginSignal.WaitOne(30000), "logged in");
                Assert.False(String.IsNullOrEmpty(client.user.accessToken));
            }
            return client;
        }

        /// <summary>Program.wsClient, which UPDATE_FIELD answers through, logged in and synchronized.</summary>
        public static WebSocketClient ProgramClient(List<WebSocketClient> clients)
        {
            WebSocketClient client = Connect(true, clients);
            typeof(Program).GetProperty("wsClient").SetValue(null, client);
            WaitFor(() => Synchronized(client), "files synchronized");
            return client;
        }
    }
}
