// Stand-in (replacement) for the launcher's point system: the named-pipe server the Point SDK connects to.
// NamedPipeServerStream: a Windows named pipe, or on Linux/macOS a Unix domain socket at
// Path.GetTempPath() + "CoreFxPipe_" + name, the same place .NET's NamedPipeClientStream (used by PipeClient) connects to.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Launcher
{
    /// <summary>Serves the point protocol to any number of clients until disposed.</summary>
    public sealed class LauncherServer : IDisposable
    {
        public const string DefaultPipeName = "LauncherPointSystem";

        public string PipeName { get; }
        public PointStore Store { get; }
        /// <summary>Where each request and connection is told; silent unless set.</summary>
        public Action<string> Log { get; set; } = _ => { };

        readonly CancellationTokenSource cts = new CancellationTokenSource();
        readonly List<Client> clients = new List<Client>();
        static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);
        NamedPipeServerStream waiting; // the instance waiting for the next client

        public LauncherServer(string pipeName = DefaultPipeName, string dataFile = null,
            long startPoints = PointStore.DefaultStartPoints, string playerName = PointStore.DefaultPlayerName)
        {
            PipeName = string.IsNullOrEmpty(pipeName) ? DefaultPipeName : pipeName;
            Store = new PointStore(dataFile, startPoints, playerName);
        }

        /// <summary>Loads the figures and listens; clients can connect once this returns.</summary>
        public LauncherServer Start()
        {
            Store.Load();
            var first = NewPipe(); // on Unix the socket is bound and listening from here
            _ = Task.Run(() => AcceptLoop(first));
            return this;
        }

        NamedPipeServerStream NewPipe() => waiting = new NamedPipeServerStream(PipeName, PipeDirection.InOut,
            NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

        async Task AcceptLoop(NamedPipeServerStream pipe)
        {
            while (true)
            {
                try { await pipe.WaitForConnectionAsync(cts.Token); }
                catch (Exception e)
                {
                    pipe.Dispose();
                    if (!cts.IsCancellationRequested) Log("accept failed: " + e.Message);
                    return;
                }
                var c = new Client(pipe);
                lock (clients) clients.Add(c);
                Log($"client {c.No} connected");
                _ = Task.Run(() => Serve(c));
                try { pipe = NewPipe(); }
                catch (Exception e) { Log("listen failed: " + e.Message); return; }
            }
        }

        async Task Serve(Client c)
        {
            try
            {
                using var reader = new StreamReader(c.Pipe, Utf8);
                string line;
                while ((line = await reader.ReadLineAsync(cts.Token)) != null)
                    if (line.Length > 0) Handle(c, line);
            }
            catch (Exception e) when (e is IOException || e is OperationCanceledException || e is ObjectDisposedException) { }
            finally
            {
                lock (clients) clients.Remove(c);
                c.Pipe.Dispose();
                if (!cts.IsCancellationRequested) Log($"client {c.No} disconnected");
            }
        }

        void Handle(Client c, string line)
        {
            string id = null, type = Protocol.Error;
            object reply;
            bool changed = false;
            try
            {
                if (Utf8.GetByteCount(line) > Protocol.MaxMessageSize) throw new InvalidDataException("message over " + Protocol.MaxMessageSize + " bytes");
                var req = Protocol.Parse<PipeMessage>(line);
                id = req.id; type = req.type;
                switch (req.type)
                {
                    case Protocol.GetPoints: reply = Store.Status(); break;
                    case Protocol.AddPoints:
                        { var r = Store.Add(Protocol.Parse<AmountRequest>(req.payload).amount); changed = r.success; reply = r; break; }
                    case Protocol.UsePoints:
                        { var r = Store.Use(Protocol.Parse<AmountRequest>(req.payload).amount); changed = r.success; reply = r; break; }
                    case Protocol.ReportMatchResult:
                        reply = Store.Report(Protocol.Parse<ReportMatchResultRequest>(req.payload).won); changed = true; break;
                    case Protocol.Subscribe: c.Subscribed = true; reply = Store.Notification(); break;
                    default: type = Protocol.Error; reply = new ErrorResponse { error = "unknown message type: " + req.type }; break;
                }
            }
            catch (Exception e) { type = Protocol.Error; reply = new ErrorResponse { error = "bad request: " + e.Message }; }
            string msg = Protocol.Message(id, type, reply);
            Log($"client {c.No}: {line} -> {msg}");
            c.Send(msg);
            if (changed) Notify();
        }

        /// <summary>Sends points_updated with the current figures to every subscribed client.</summary>
        void Notify()
        {
            string msg = Protocol.Message(null, Protocol.PointsUpdated, Store.Notification());
            Client[] subs;
            lock (clients) subs = clients.Where(x => x.Subscribed).ToArray();
            foreach (var s in subs) s.Send(msg);
        }

        /// <summary>Stops listening and closes every client's pipe (clients see the launcher go away).</summary>
        public void Dispose()
        {
            if (cts.IsCancellationRequested) return;
            cts.Cancel();
            waiting?.Dispose(); // at once, so the socket file is gone before a process exits
            Client[] all;
            lock (clients) { all = clients.ToArray(); clients.Clear(); }
            foreach (var c in all) c.Pipe.Dispose();
        }

        sealed class Client
        {
            static int count;
            public readonly int No = Interlocked.Increment(ref count);
            public readonly NamedPipeServerStream Pipe;
            public volatile bool Subscribed;
            public Client(NamedPipeServerStream pipe) { Pipe = pipe; }

            public void Send(string json)
            {
                byte[] bytes = Utf8.GetBytes(json + "\n");
                try { lock (this) { Pipe.Write(bytes, 0, bytes.Length); Pipe.Flush(); } }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) { }
            }
        }
    }
}
