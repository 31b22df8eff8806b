/*
 * Logs in to the application server through ServerProxy with the host, port, user and password
 * given on the command line, then sends a write, a read, a server-date request and an SQL call,
 * printing each answer. It exits with 1 when the login is refused and 0 after all calls; the
 * finally block disposes the proxy on every path, including exceptions.
 */
using System;
using System.Text;
using AppServerBridge;

namespace Example
{
    // Does a COM client's part: Example.exe HOST PORT USER PASSWORD
    class Program
    {
        static int Main(string[] args)
        {
            var proxy = new ServerProxy();
            try
            {
                // Fewer than four arguments throws IndexOutOfRangeException here or at the login,
                // and the finally block still runs Dispose.
                proxy.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                // A result of 1 means refused, with the reason in error.
                if (proxy.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
                {
                    Console.WriteLine("Login refused: " + error);
                    return 1;
                }
                // Assumes the login answer is an object[] with at least one entry.
                Console.WriteLine("Logged in as " + ((object[])dataOut)[0]);

                int errorCount;
                object ownerData = null;
                // The delta is the UTF-8 bytes of newline-separated rows; ownerData keeps whatever
                // comes back and is passed on to AS_GetRecords.
                proxy.AS_ApplyUpdates("Employees", Encoding.UTF8.GetBytes("1;Ana\n2;Luis\n3;Marta"), 0, out errorCount, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: " + errorCount + " errors");

                int recsOut;
                object param = DBNull.Value;
                // Count -1 asks for every row, DBNull.Value goes as the parameters, and the answer
                // is cast to byte[] and printed as UTF-8 text.
                var packet = (byte[])proxy.AS_GetRecords("Employees", -1, out recsOut, 0, null, ref param, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + recsOut + " rows");
                Console.WriteLine(Encoding.UTF8.GetString(packet));

                Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());

                object sqlOut;
                int result = proxy.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM EMPLOYEES" }, out sqlOut, out error);
                // On success error is empty, so only the joined result items appear.
                Console.WriteLine("EjecutarSQL: " + result + " " + string.Join(" | ", (object[])sqlOut) + error);
                return 0;
            }
            finally
            {
                proxy.Dispose();
            }
        }
    }
}
