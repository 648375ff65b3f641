/*
 * Tests KNmRdisa against the AppServer service, which runs in this same process behind a net.tcp
 * host on one loopback port. xUnit creates a new class instance for each test, so every test opens
 * its own host and KNmRdisa client, and Dispose closes both. Most tests log in first, because the
 * service rejects other calls while its per-session user is unset. The dropped-link tests restart
 * the host, which discards the server-side session, and then check which members log in again and
 * which raise a COMException carrying the exception type and the Inactivity text. Two tests reach
 * private fields by reflection and depend on the names Providers and com.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KNmRdisaBD;
using Xunit;

// Every test hosts the stand-in server on the same port.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmRdisaBD.Tests
{
    public class KNmRdisaTests : IDisposable
    {
        /// <summary>
        /// The assertions expect this text right after the exception's type name in the
        /// COMException message when a call meets a dropped link. Some members put two spaces
        /// between the type name and the text, others none.
        /// </summary>
        private const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// The port is chosen once and reused by every test instance and by RestartHost, which is
        /// why parallel runs are disabled.
        /// </summary>
        private static readonly int Port = FreePort();
        /// <summary>
        /// Field initializers run before the constructor body, so this host is already open when
        /// Set_Appserver points the client at Port.
        /// </summary>
        private ServiceHost host = AppServer.Program.Start(Port);
        private readonly KNmRdisa server = new KNmRdisa();

        public KNmRdisaTests()
        {
            server.Set_Appserver("localhost", Port.ToString());
        }

        /// <summary>
        /// The client is disposed before the host. A test that has already disposed server relies
        /// on a second Dispose not throwing.
        /// </summary>
        public void Dispose()
        {
            server.Dispose();
            host.Close();
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the operating system pick a free loopback port. The listener
            // is stopped at once so that the host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void Login()
        {
            object data;
            string error;
            // The service accepts any non-empty user and password. The user given here is the one
            // that later assertions expect echoed back.
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secreto" }, out data, out error));
        }

        /// <summary>
        /// Closing the host drops the client's session. The new host then creates a fresh
        /// AppServerService with no user, so the client gets served only after it logs in again.
        /// </summary>
        private void RestartHost()
        {
            host.Close();
            host = AppServer.Program.Start(Port);
        }

        [Fact]
        public void ProgramLoginOpensTheSessionOrReturnsTheServersError()
        {
            object data;
            string error;
            // An empty password gives 1 and the service's text. The same instance can then log in
            // successfully.
            Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "" }, out data, out error));
            Assert.Equal("User and password are required", error);
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secreto" }, out data, out error));
            Assert.Equal(new object[] { "ana" }, (object[])data);
        }

        [Fact]
        public void ProviderCallsKeepAndReturnRows()
        {
            Login();
            object ownerData = null, parameters = null;
            int errorCount, recsOut;
            // The service returns null from AS_ApplyUpdates, and the client is expected to hand
            // back DBNull.Value. The delta splits into rows "a" and "b", and AS_Execute adds "c".
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("Providers", Encoding.UTF8.GetBytes("a\nb"), -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            server.AS_Execute("Providers", "c", ref parameters, ref ownerData);

            // A non-array value goes in, and the test expects parameters to come back from
            // AS_GetRecords as an empty string.
            parameters = 5;
            // Count 2 takes the first two of the three rows, so the result is "a\nb" and recsOut
            // is 2.
            object records = server.AS_GetRecords("Providers", 2, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal("a\nb", Encoding.UTF8.GetString((byte[])records));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);
            Assert.Contains("Providers", ((string)server.AS_GetProviderNames()).Split('\n'));
            // AS_GetParams counts every row, giving 3. The AS_RowRequest index is zero-based, so
            // index 2 gives "c".
            Assert.Equal(3, server.AS_GetParams("Providers", ref ownerData));
            Assert.Equal("c", Encoding.UTF8.GetString((byte[])server.AS_RowRequest("Providers", 2, 0, ref ownerData)));
            // AS_DataRequest joins the inputs with commas: "x" and 1 give "x,1".
            Assert.Equal("x,1", server.AS_DataRequest("Providers", new object[] { "x", 1 }));
        }

        [Fact]
        public void AsignaEmpresaAndGenericShareTheSession()
        {
            Login();
            server.AsignaEmpresa(new object[] { "ACME" });
            object data;
            // Generic returns the input count, 2, and puts the session's user and company ahead of
            // the inputs. This shows that both calls reached the same server session.
            Assert.Equal(2, server.Generic(new object[] { "x", 7 }, out data));
            Assert.Equal(new object[] { "ana", "ACME", "x", 7 }, (object[])data);
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServersClock()
        {
            Login();
            // The host shares this process's clock. The one-minute margin allows for the time the
            // call takes.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasReachesTheServer()
        {
            Login();
            // The service writes the exit to the Console.Out of this same process, so swapping the
            // writer captures it. Restoring the writer in finally keeps later output on the real
            // console.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                server.ActualizarSalidas("NOMINA");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("ana left NOMINA", output.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArregloAndGenerarRMT()
        {
            Login();
            object data;
            server.BuscarPathProgramaArreglo(new object[] { "Nomina", "Reportes" }, "/x", "U", "ana", out data);
            // Each program name gets ".exe " plus the parameters, so "Nomina" with "/x" gives
            // "Nomina.exe /x". GenerarRMT returns the number of inputs, 3.
            Assert.Equal(new object[] { "Nomina.exe /x", "Reportes.exe /x" }, (object[])data);
            Assert.Equal(3, server.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQLRunsTheStatementOrReturnsTheError()
        {
            Login();
            object data;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])data);
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out data, out error));
            Assert.Equal("The SQL statement is empty", error);
        }

        [Fact]
        public void ServiceFaultBecomesCOMExceptionWithItsText()
        {
            object data;
            // Without a login, the service raises a FaultException, and the client is expected to
            // turn it into a COMException with the same message.
            Assert.Equal("No session is open: log in first", Assert.Throws<COMException>(() => server.Generic(new object[] { "x" }, out data)).Message);
        }

        [Fact]
        public void DBNullInputsGoOutAsOneEmptyString()
        {
            Login();
            object data;
            // A DBNull input is expected to reach the service as a one-element array holding "",
            // so Generic counts 1 and appends "". The company is null because this session never
            // called AsignaEmpresa. AS_DataRequest below joins that single "" into "".
            Assert.Equal(1, server.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "ana", null, "" }, (object[])data);
            Assert.Equal("", server.AS_DataRequest("Providers", DBNull.Value));
        }

        // Under Mono the first call after the host restarts fails with a TimeoutException, on
        // which EjecutarSQL reconnects but does not resend the statement.
        [Fact]
        public void ReconnectingMembersLogInAgainAfterADroppedLink()
        {
            Login();
            RestartHost();
            object data;
            string error;
            // The first call after the restart throws. The second returns 0, and the service
            // allows that only after a login on the new session, so the client must have logged in
            // again by itself.
            Assert.Equal("System.TimeoutException  " + Inactivity, Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "SELECT 2" }, out data, out error)).Message);
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 2" }, out data, out error));
            Assert.Equal(new object[] { "SELECT 2" }, (object[])data);

            RestartHost();
            object ownerData = null, parameters = null;
            int recsOut;
            // This succeeds on the first call after a restart and finds no rows, because nothing
            // is ever added under "Empty".
            server.AS_GetRecords("Empty", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(0, recsOut);
        }

        // Holding the stand-in's lock on its rows keeps the delta waiting on the server until the
        // one-second reply timeout has passed; it is applied once the lock is released.
        [Fact]
        public void TimedOutApplyUpdatesIsNotSentAgain()
        {
            Login();
            // This is the same static dictionary that the service locks, reachable here because
            // the host runs in this process.
            object providers = typeof(AppServer.AppServerService).GetField("Providers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Shortening OperationTimeout on the client's channel to one second makes the blocked
            // call time out quickly.
            IContextChannel channel = (IContextChannel)typeof(KNmRdisa).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            channel.OperationTimeout = TimeSpan.FromSeconds(1);
            object ownerData = null, parameters = null;
            int errorCount, recsOut;
            // While this thread holds the monitor, the service's AS_ApplyUpdates waits at its own
            // lock on the same object.
            Monitor.Enter(providers);
            try
            {
                Assert.Equal("System.TimeoutException" + Inactivity, Assert.Throws<COMException>(() => server.AS_ApplyUpdates("Timed", Encoding.UTF8.GetBytes("a"), -1, out errorCount, ref ownerData)).Message);
            }
            finally
            {
                Monitor.Exit(providers);
            }
            server.AS_GetRecords("Timed", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            // One row and not two: the delta was applied once after the lock was released, and the
            // client did not send it again.
            Assert.Equal(1, recsOut);
        }

        [Fact]
        public void MembersWithoutReconnectRaiseTheInactivityText()
        {
            Login();
            RestartHost();
            object ownerData = null;
            // AS_GetParams throws on the first call after a restart instead of logging in again.
            string message = Assert.Throws<COMException>(() => server.AS_GetParams("Empty", ref ownerData)).Message;
            Assert.Equal("System.TimeoutException" + Inactivity, message);

            // Set_Appserver is called again so that the second half starts from a working
            // connection before it logs in.
            server.Set_Appserver("localhost", Port.ToString());
            Login();
            RestartHost();
            message = Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message;
            Assert.Equal("System.TimeoutException  " + Inactivity, message);
        }

        [Fact]
        public void ProgramLoginOnADroppedLinkReturnsZeroWithTheMessage()
        {
            Login();
            RestartHost();
            object data;
            string error;
            // On a dropped link, ProgramLogin still returns 0, but data is the integer 0 rather
            // than an array and error holds a message.
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secreto" }, out data, out error));
            Assert.Equal(0, data);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void DisposeClosesTheChannelOrAbortsAFaultedOne()
        {
            Login();
            // After Dispose, calls are expected to fail with a COMException whose message begins
            // with ObjectDisposedException's type name.
            server.Dispose();
            object data;
            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => server.Generic(new object[] { "x" }, out data)).Message);

            server.Set_Appserver("localhost", Port.ToString());
            Login();
            RestartHost();
            // This call meets the dropped link. The Dispose after it must not throw, and the
            // class's Dispose then disposes server once more.
            Assert.Throws<COMException>(() => server.Generic(new object[] { "x" }, out data));
            server.Dispose();
        }
    }
}
