// Does the Delphi client's part: Example.exe HOST PORT USER PASSWORD COMPANY
using System;
using System.Text;
using KNmRdisaBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The five arguments are read by position: 0 host, 1 port, 2 user, 3 password, 4
            // company; with fewer than five, this indexing throws IndexOutOfRangeException.
            string user = args[2], company = args[4];
            KNmRdisa server = new KNmRdisa();
            server.Set_Appserver(args[0], args[1]);

            object data;
            string error;
            // A return of 1 means the login was refused and error holds the server's text. On
            // success, data is cast below on the assumption that it holds an object array whose
            // first element is the user.
            if (server.ProgramLogin(new object[] { user, args[3] }, out data, out error) == 1)
            {
                Console.WriteLine("Login failed: " + error);
                return;
            }
            Console.WriteLine("Logged in as " + ((object[])data)[0]);

            // The company goes to the server session behind this KNmRdisa instance, so it has to
            // be sent before calls whose answers include it, such as Generic.
            server.AsignaEmpresa(new object[] { company });
            Console.WriteLine("Company: " + company);
            Console.WriteLine("Server date: " + server.BuscarFechaServidor());
            int count = server.Generic(new object[] { "Generic", user }, out data);
            Console.WriteLine("Generic: " + count + " -> " + string.Join(", ", (object[])data));

            // Each company gets its own provider name, so company "01" uses "Clients01".
            string provider = "Clients" + company;
            object ownerData = null, parameters = null;
            int errorCount, recsOut;
            // The delta is UTF-8 text with user and company on two lines. MaxErrors -1 sets no
            // error limit.
            object result = server.AS_ApplyUpdates(provider, Encoding.UTF8.GetBytes(user + "\n" + company), -1, out errorCount, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: " + errorCount + " errors, result " + (result is DBNull ? "DBNull" : result));
            server.AS_Execute(provider, "Row by " + user, ref parameters, ref ownerData);
            Console.WriteLine("AS_Execute: added a row");
            // Count -1 asks for every row. The rows come back as newline-separated UTF-8 bytes,
            // and each newline is shown as " | " so the output fits on one line.
            result = server.AS_GetRecords(provider, -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " rows: " + Encoding.UTF8.GetString((byte[])result).Replace("\n", " | "));
            Console.WriteLine("AS_GetProviderNames: " + ((string)server.AS_GetProviderNames()).Replace("\n", ", "));
            Console.WriteLine("AS_GetParams: " + server.AS_GetParams(provider, ref ownerData) + " rows");
            Console.WriteLine("AS_RowRequest(1): " + Encoding.UTF8.GetString((byte[])server.AS_RowRequest(provider, 1, 0, ref ownerData)));
            Console.WriteLine("AS_DataRequest: " + server.AS_DataRequest(provider, new object[] { user, company }));

            server.BuscarPathProgramaArreglo(new object[] { "Payroll", "Reports" }, "/" + company, "U", user, out data);
            Console.WriteLine("BuscarPathProgramaArreglo: " + string.Join(", ", (object[])data));
            Console.WriteLine("GenerarRMT: " + server.GenerarRMT(new object[] { company, user }));
            int sql = server.EjecutarSQL(new object[] { "SELECT * FROM " + provider }, out data, out error);
            // EjecutarSQL returns 1 when it fails, with the reason in error; otherwise the first
            // element of data is printed.
            Console.WriteLine("EjecutarSQL: " + sql + (sql == 1 ? " " + error : " -> " + ((object[])data)[0]));
            server.ActualizarSalidas("Example");
            Console.WriteLine("ActualizarSalidas: exit recorded");
            server.Dispose();
        }
    }
}
