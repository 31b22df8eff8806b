/*
 * Hosts AppServerService in this process on a fixed loopback port and drives ServerProxy against
 * it. The tests check that calls and their out and ref values reach the caller, that DBNull.Value
 * and null arguments are converted, and that server faults and other exceptions surface as
 * COMException. RestartServer drops every server session, which the tests use to check when the
 * proxy reconnects, logs in again and retries. xUnit builds a new instance for each test, so every
 * test opens its own host on the same port and closes it in Dispose.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using AppServer;
using AppServerBridge;
using Xunit;

namespace AppServerBridge.Tests
{
    // The stand-in application server is hosted in this process on one loopback port; the tests of
    // this class run one after another.
    public class ServerProxyTests : IDisposable
    {
        /// <summary>
        /// If another process holds this port, opening the host fails and every test in the class
        /// fails with it.
        /// </summary>
        const int Port = 48731;
        /// <summary>
        /// Text the tests expect in the COMException raised when a call runs into a session that a
        /// server restart has dropped.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado";
        /// <summary>
        /// AppServerService keeps its providers in a static dictionary, so rows outlive host
        /// restarts and earlier tests. Each test therefore uses its own provider name.
        /// </summary>
        ServiceHost host = AppServerService.Open(Port);

        public void Dispose()
        {
            host.Close();
        }

        /// <summary>
        /// Closing the host ends every session, and new sessions start logged out. Provider rows
        /// survive because they are static.
        /// </summary>
        void RestartServer()
        {
            host.Close();
            host = AppServerService.Open(Port);
        }

        static ServerProxy Connect()
        {
            var proxy = new ServerProxy();
            proxy.Set_Appserver("localhost", Port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            return proxy;
        }

        /// <summary>
        /// AppServerService returns null from AS_ApplyUpdates; the tests expect the proxy to hand
        /// that back as DBNull.Value.
        /// </summary>
        static object Apply(ServerProxy proxy, string provider, string rows)
        {
            int errorCount;
            object ownerData = null;
            return proxy.AS_ApplyUpdates(provider, Encoding.UTF8.GetBytes(rows), 0, out errorCount, ref ownerData);
        }

        /// <summary>
        /// CommandText goes as null, while the server filters rows with string.Contains, which
        /// rejects null. The expected rows come back only if the proxy sends a text that every row
        /// contains, such as an empty string.
        /// </summary>
        static string GetRecords(ServerProxy proxy, string provider, int count, ref object param, out object ownerData)
        {
            int recsOut;
            ownerData = null;
            var packet = (byte[])proxy.AS_GetRecords(provider, count, out recsOut, 0, null, ref param, ref ownerData);
            // Splitting an empty packet still yields one element, so this check holds only when at
            // least one row comes back. Every caller reads a provider that has rows.
            Assert.Equal(Encoding.UTF8.GetString(packet).Split('\n').Length, recsOut);
            return Encoding.UTF8.GetString(packet);
        }

        [Fact]
        public void SetAppserverConnectsAndDisposeClosesTheChannel()
        {
            var proxy = Connect();
            proxy.Dispose();
            // After Dispose, calls throw a COMException whose message contains "Disposed". A proxy
            // that never got Set_Appserver throws as well.
            var ex = Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());
            Assert.Contains("Disposed", ex.Message);
            Assert.Throws<COMException>(() => new ServerProxy().BuscarFechaServidor());
        }

        [Fact]
        public void ProgramLoginGivesBackTheServerAnswer()
        {
            var proxy = new ServerProxy();
            proxy.Set_Appserver("localhost", Port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            // The server answers a good login with the user name alone.
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal("", error);

            // An empty user name is refused with 1 and the server's reason.
            Assert.Equal(1, proxy.ProgramLogin(new object[] { "", "secret" }, out dataOut, out error));
            Assert.Equal("User and password are required", error);
        }

        [Fact]
        public void ReadsThroughAProvider()
        {
            var proxy = Connect();
            Apply(proxy, "Read", "1;Ana\n2;Luis\n3;Marta");
            object param = "", ownerData = null;
            // Count 2 takes the first two of the three rows.
            Assert.Equal("1;Ana\n2;Luis", GetRecords(proxy, "Read", 2, ref param, out ownerData));
            // AS_GetParams answers with the provider's row count, 3. AS_RowRequest uses a
            // zero-based index, so 1 gives "2;Luis".
            Assert.Equal(3, proxy.AS_GetParams("Read", ref ownerData));
            Assert.Equal("2;Luis", proxy.AS_RowRequest("Read", 1, 0, ref ownerData));
            // AS_DataRequest answers with the row count, then each item quoted and joined with
            // commas.
            Assert.Equal("3:'a','b'", proxy.AS_DataRequest("Read", new object[] { "a", "b" }));
            // The test checks only that the list contains this name, because the static providers
            // also hold names added by other tests.
            Assert.Contains("Read", ((string)proxy.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void WritesThroughAProvider()
        {
            var proxy = Connect();
            int errorCount;
            object ownerData = null;
            proxy.AS_ApplyUpdates("Write", Encoding.UTF8.GetBytes("1;Ana\n2;Luis"), 0, out errorCount, ref ownerData);
            Assert.Equal(0, errorCount);
            // OwnerData comes back as the row count after the append, 2 for this fresh provider.
            Assert.Equal(2, ownerData);
            object param = "", unused;
            Assert.Equal("1;Ana\n2;Luis", GetRecords(proxy, "Write", -1, ref param, out unused));

            object execParams = "", execOwner = null;
            // Params comes back as the number of rows containing "Luis", 1, and OwnerData as the
            // row count, 2.
            proxy.AS_Execute("Write", "Luis", ref execParams, ref execOwner);
            Assert.Equal(1, execParams);
            Assert.Equal(2, execOwner);
        }

        [Fact]
        public void ServerProgramCallsReachTheSession()
        {
            var proxy = Connect();
            // The company is kept per session and goes first in each path: "ACME/ADM/ana/P1 -x".
            proxy.AsignaEmpresa(new object[] { "ACME" });
            proxy.ActualizarSalidas("P1");
            object paths;
            proxy.BuscarPathProgramaArreglo(new object[] { "P1" }, "-x", "ADM", "ana", out paths);
            Assert.Equal(new object[] { "ACME/ADM/ana/P1 -x" }, (object[])paths);
            // Only P1 had its outputs updated in this session, so the count is 1 of 2.
            Assert.Equal(1, proxy.GenerarRMT(new object[] { "P1", "P2" }));
            object dataOut;
            // Generic answers with the item count and the items in reverse order.
            Assert.Equal(2, proxy.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "b", "a" }, (object[])dataOut);
            // The server reads DateTime.Now in this same process, so a one-minute window is
            // enough.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQLGivesBackResultRowsAndError()
        {
            var proxy = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // The answer is user, company and statement. The company is empty because this session
            // never called AsignaEmpresa.
            Assert.Equal(new object[] { "ana", "", "SELECT 1" }, (object[])dataOut);
            Assert.Equal("", error);

            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("No SQL statement given", error);
        }

        [Fact]
        public void ReconnectsLogsInAgainAndRetriesOnce()
        {
            var proxy = Connect();
            Apply(proxy, "Retry", "1;Ana");

            // After the restart the read still succeeds, so the test expects the proxy to
            // reconnect, log in again and retry the read. The row is still there because providers
            // are static.
            RestartServer();
            object param = "", ownerData;
            Assert.Equal("1;Ana", GetRecords(proxy, "Retry", -1, ref param, out ownerData));

            // A write that times out is reported and not sent again; the proxy has reconnected.
            RestartServer();
            // A write that meets a dropped session must fail with the inactivity text. The next
            // write shows the proxy is connected again.
            var ex = Assert.Throws<COMException>(() => Apply(proxy, "Retry", "2;Luis"));
            Assert.Contains(Inactivity, ex.Message);
            Assert.Same(DBNull.Value, Apply(proxy, "Retry", "3;Marta"));

            RestartServer();
            object dataOut;
            string error;
            // EjecutarSQL is treated like the write: it is not retried after a restart, but the
            // next call succeeds.
            ex = Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Contains(Inactivity, ex.Message);
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
        }

        [Fact]
        public void ServerFaultsAndOtherErrorsBecomeCOMExceptions()
        {
            var proxy = Connect();
            object param = "", ownerData;
            // The text of a server FaultException becomes the COMException message unchanged.
            var fault = Assert.Throws<COMException>(() => GetRecords(proxy, "Missing", -1, ref param, out ownerData));
            Assert.Equal("Unknown provider: Missing", fault.Message);

            // A string passed where an object[] is needed fails outside the server. Such errors
            // give a message starting with the exception's type name.
            var other = Assert.Throws<COMException>(() => proxy.GenerarRMT("P1"));
            Assert.StartsWith("System.InvalidCastException", other.Message);
        }

        [Fact]
        public void ArgumentsAreConvertedForTheContract()
        {
            var proxy = Connect();
            Assert.Same(DBNull.Value, Apply(proxy, "Convert", "1;Ana"));

            // AppServerService joins Params into OwnerData, so "" shows that DBNull.Value produced
            // no visible parameter. "x" shows a string is sent as its value.
            object param = DBNull.Value, ownerData;
            Assert.Equal("1;Ana", GetRecords(proxy, "Convert", -1, ref param, out ownerData));
            Assert.Equal("", ownerData);
            param = "x";
            GetRecords(proxy, "Convert", -1, ref param, out ownerData);
            Assert.Equal("x", ownerData);
            // The ref parameter is expected back as an empty string, not as the "x" that was sent.
            Assert.Equal("", param);

            // The answer "1:''" is one row and one empty item. Together with Generic's answer
            // {""}, this shows DBNull.Value reaches the server as a one-element array holding an
            // empty string.
            Assert.Equal("1:''", proxy.AS_DataRequest("Convert", DBNull.Value));
            object dataOut;
            Assert.Equal(1, proxy.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
        }

        [Fact]
        public void DroppedSessionAnswersWithoutRetrying()
        {
            var loginProxy = Connect();
            var callProxy = Connect();
            RestartServer();

            object dataOut;
            string error;
            // After the restart a login still returns 0, but error must carry a message.
            Assert.Equal(0, loginProxy.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            Assert.NotEmpty(error);

            // The other proxy's call must fail with the inactivity text and not be retried.
            var ex = Assert.Throws<COMException>(() => callProxy.BuscarFechaServidor());
            Assert.Contains(Inactivity, ex.Message);
        }

        [Fact]
        public void RefusedLoginIsWhatAReconnectUses()
        {
            var proxy = Connect();
            Apply(proxy, "Refused", "1;Ana");
            object dataOut;
            string error;
            // The refused login comes after a successful one. On reconnect the proxy is expected
            // to log in with these last arguments, so the server's refusal text becomes the read's
            // COMException message.
            proxy.ProgramLogin(new object[] { "", "secret" }, out dataOut, out error);
            RestartServer();

            object param = "", ownerData;
            var ex = Assert.Throws<COMException>(() => GetRecords(proxy, "Refused", -1, ref param, out ownerData));
            Assert.Equal("User and password are required", ex.Message);
        }
    }
}
