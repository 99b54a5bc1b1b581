/*
 * Starts the server app when constructed and stops it on disposal; a test class shares one
 * instance as its class fixture.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;

namespace Tests.Repository
{
    /// <summary>The KS6800A stand-in, started in-process on a free loopback port.</summary>
    public sealed class RepositoryServer : IDisposable
    {
        private readonly WebApplication _app;

        public string BaseUrl { get; }

        public RepositoryServer()
        {
            // Port 0 makes the OS pick a free port; the real address is read from Urls only after
            // the start.
            _app = Keysight.KS6800A.Stub.Program.Create(new[] { "--urls", "http://127.0.0.1:0" });
            _app.StartAsync().GetAwaiter().GetResult();
            BaseUrl = _app.Urls.First();
        }

        public void Dispose()
        {
            _app.StopAsync().GetAwaiter().GetResult();
        }
    }
}
