// Does the COM caller's part: creates KNmDispo, binds to it through IKNmDispo and Midas.IAppServer,
// calls its jobs against the application server and prints what each returns.
// Usage: mono Example.exe HOST PORT USER
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KNmDispoBD;

class Example
{
    /// <summary>
    /// Prints a nested object[] recursively as "[a, b]" and any other value through
    /// Convert.ToString, so null prints as an empty string; for example new object[] { "Welcome
    /// ana" } prints "[Welcome ana]".
    /// </summary>
    static string Show(object value)
    {
        object[] items = value as object[];
        return items == null ? Convert.ToString(value) : "[" + string.Join(", ", items.Select(Show)) + "]";
    }

    static void Main(string[] args)
    {
        IKNmDispo dispo = new KNmDispo();
        // The same KNmDispo object serves both interfaces, so the AS_ calls below act on the
        // object whose server Set_Appserver chose.
        Midas.IAppServer appServer = (Midas.IAppServer)dispo;
        // owner starts null and parameters starts as DBNull.Value; the tests show KNmDispo sends
        // DBNull and null to the server as empty strings.
        object data, owner = null, parameters = DBNull.Value;
        string error;
        int count;

        // args[0] is the host and args[1] the port; the tests also make this call before any other
        // member.
        dispo.Set_Appserver(args[0], args[1]);
        Console.WriteLine("ProgramLogin: " + dispo.ProgramLogin(new object[] { args[2] }, out data, out error) + " " + Show(data) + " " + error);
        dispo.AsignaEmpresa(new object[] { "ACME" });
        Console.WriteLine("Generic: " + dispo.Generic(new object[] { "balance", 2026 }, out data) + " " + Show(data));
        Console.WriteLine("BuscarFechaServidor: " + dispo.BuscarFechaServidor());
        dispo.ActualizarSalidas("NM001");
        Console.WriteLine("ActualizarSalidas: NM001 sent");
        dispo.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "/apps", "A", args[2], out data);
        Console.WriteLine("BuscarPathProgramaArreglo: " + Show(data));
        Console.WriteLine("GenerarRMT: " + dispo.GenerarRMT(new object[] { "rmt", 1, 2 }));
        Console.WriteLine("EjecutarSQL: " + dispo.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error) + " " + Show(data) + " " + error);

        object rows = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
        // GetType needs a non-null result; in the tests this call hands back DBNull.Value, so this
        // prints that type's name and the error count.
        Console.WriteLine("AS_ApplyUpdates: " + appServer.AS_ApplyUpdates("clients", rows, 0, out count, ref owner).GetType().Name + " errors " + count);
        Console.WriteLine("AS_GetRecords: " + Show(appServer.AS_GetRecords("clients", -1, out count, 0, null, ref parameters, ref owner)) + " records " + count);
        Console.WriteLine("AS_RowRequest: " + Show(appServer.AS_RowRequest("clients", new object[] { 2 }, 0, ref owner)));
        Console.WriteLine("AS_GetProviderNames: " + Show(appServer.AS_GetProviderNames()));
        Console.WriteLine("AS_DataRequest: " + Show(appServer.AS_DataRequest("clients", new object[] { "count" })));
        parameters = new object[] { "city", "Lima" };
        appServer.AS_Execute("clients", "UPDATE clients SET city = :city", ref parameters, ref owner);
        Console.WriteLine("AS_GetParams: " + Show(appServer.AS_GetParams("clients", ref owner)));
        // An empty command makes the server fault, and KNmDispo raises that fault as a
        // COMException carrying the server's message.
        try
        {
            appServer.AS_Execute("clients", "", ref parameters, ref owner);
        }
        catch (COMException ex)
        {
            Console.WriteLine("AS_Execute with no command: COMException " + ex.Message);
        }

        Console.WriteLine("Restart the server and press Enter to see EjecutarSQL log in again and retry; end the input to skip.");
        // ReadLine gives null at end of input, which skips the retry; after a restart, the tests
        // show EjecutarSQL logging in again as the same user before it runs.
        if (Console.ReadLine() != null)
            Console.WriteLine("EjecutarSQL: " + dispo.EjecutarSQL(new object[] { "SELECT 2" }, out data, out error) + " " + Show(data) + " " + error);
        ((IDisposable)dispo).Dispose();
    }
}
