/*
 * Runs KNmDispo the way its COM caller does, against DispoService hosted in this process. xUnit
 * makes a new instance for each test, so each test gets its own server, port and KNmDispo. The
 * constructor starts the host before it points KNmDispo at it, and Dispose disposes KNmDispo
 * before it closes the host. ServerLines captures the lines the server prints to the console, to
 * check what reached it. SlowServerLines shortens the channel's timeout and slows those lines down
 * so that a call times out. RestartServer drops the server's session state.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using DispoServer;
using KNmDispoBD;
using Xunit;

// Drives KNmDispo as its COM caller does, through IKNmDispo and Midas.IAppServer, against the stand-in
// server hosted in-process on a free loopback port.
public class KNmDispoTests : IDisposable
{
    /// <summary>
    /// The text that a timed-out call, or a member that does not retry after a restart, ends its
    /// COMException message with.
    /// </summary>
    private const string IdleMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    private readonly int port;
    private ServiceHost host;
    private readonly IKNmDispo dispo = new KNmDispo();
    private readonly Midas.IAppServer appServer;
    /// <summary>
    /// Shared out and ref targets for the calls, so helpers such as Login leave their results here
    /// for the test to check.
    /// </summary>
    private object data, owner;
    private string error;
    private int count;

    public KNmDispoTests()
    {
        // Port 0 lets the system pick a free loopback port; the listener is stopped only to free
        // that port for the host.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = DispoService.Start(port);
        appServer = (Midas.IAppServer)dispo;
        dispo.Set_Appserver("localhost", port.ToString());
    }

    public void Dispose()
    {
        ((IDisposable)dispo).Dispose();
        host.Close();
    }

    private int Login(string user)
    {
        return dispo.ProgramLogin(new object[] { user }, out data, out error);
    }

    /// <summary>
    /// Reopens the host on the same port, so KNmDispo's address still works but the server's
    /// per-session state (user, company, rows, params) is gone.
    /// </summary>
    private void RestartServer()
    {
        host.Close();
        host = DispoService.Start(port);
    }

    /// <summary>
    /// The in-process server logs through Console.WriteLine, so swapping Console.Out collects its
    /// lines; the finally puts the real console back even when calls throws.
    /// </summary>
    private static string ServerLines(Action calls, StringWriter lines = null)
    {
        TextWriter console = Console.Out;
        lines = lines ?? new StringWriter();
        Console.SetOut(lines);
        try { calls(); }
        finally { Console.SetOut(console); }
        return lines.ToString();
    }

    // A slow server: it takes a second over each call, the channel waits half a second, and the late call is
    // served before its lines are read.
    private class SlowWriter : StringWriter
    {
        /// <summary>
        /// The server logs at the start of every call, so this delays each call by a second before
        /// it can reply.
        /// </summary>
        public override void WriteLine(string value)
        {
            Thread.Sleep(1000);
            base.WriteLine(value);
        }
    }

    private string SlowServerLines(Action calls)
    {
        // Reads KNmDispo's private field "com" by reflection to reach its channel and cut the
        // operation timeout to 500 ms. A rename of that field breaks these tests.
        object channel = typeof(KNmDispo).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dispo);
        ((IContextChannel)channel).OperationTimeout = TimeSpan.FromMilliseconds(500);
        // The second sleep lets the late call finish logging before Console.Out is restored. For
        // example, a call gives up at 0.5 s, and the server writes its line at 1 s.
        return ServerLines(() => { calls(); Thread.Sleep(1000); }, new SlowWriter());
    }

    private void AddClients()
    {
        object rows = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
        Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("clients", rows, 0, out count, ref owner));
        Assert.Equal(0, count);
    }

    [Fact]
    public void ProgramLogin_AnswersForTheUser()
    {
        Assert.Equal(0, Login("ana"));
        Assert.Equal(new object[] { "Welcome ana" }, data);
    }

    [Fact]
    public void Generic_AnswersTheItemsWithTheSessionsUser()
    {
        Login("ana");
        Assert.Equal(2, dispo.Generic(new object[] { "balance", 2026 }, out data));
        // Generic answers the session's user and company before the items; company is null because
        // AsignaEmpresa was never called, and 2 is the item count.
        Assert.Equal(new object[] { "ana", null, "balance", 2026 }, data);
    }

    [Fact]
    public void BuscarFechaServidor_GivesTheServersClock()
    {
        Assert.InRange(dispo.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas_ReachesTheServerForTheUser()
    {
        Login("ana");
        Assert.Contains("ActualizarSalidas \"ana\" \"left program\" \"NM001\"", ServerLines(() => dispo.ActualizarSalidas("NM001")));
    }

    [Fact]
    public void BuscarPathProgramaArreglo_AnswersAPathPerProgram()
    {
        dispo.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "/apps", "A", "ana", out data);
        Assert.Equal(new object[] { "/apps/NM001.exe", "/apps/NM002.exe" }, data);
    }

    [Fact]
    public void GenerarRMT_ReturnsTheItemsTaken()
    {
        Assert.Equal(3, dispo.GenerarRMT(new object[] { "rmt", 1, 2 }));
    }

    [Fact]
    public void AsignaEmpresa_IsSeenInALaterAnswer()
    {
        dispo.AsignaEmpresa(new object[] { "ACME" });
        dispo.Generic(new object[] { "x" }, out data);
        Assert.Equal("ACME", ((object[])data)[1]);
    }

    [Fact]
    public void EjecutarSQL_AnswersWhatRanForWhom()
    {
        Login("ana");
        Assert.Equal(0, dispo.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
        Assert.Equal(new object[] { "SELECT 1", "ana" }, data);
        // The first EjecutarSQL ran outside the capture, so the single match shows the timed-out
        // call reached the server only once and was not retried.
        string lines = SlowServerLines(() => Assert.EndsWith(IdleMessage,
            Assert.Throws<COMException>(() => dispo.EjecutarSQL(new object[] { "SELECT 2" }, out data, out error)).Message));
        Assert.Single(Regex.Matches(lines, "EjecutarSQL"));
    }

    [Fact]
    public void AS_GetProviderNames_NamesTheProvidersWithRows()
    {
        AddClients();
        Assert.Equal("clients", appServer.AS_GetProviderNames());
    }

    [Fact]
    public void AS_ApplyUpdates_RowsComeBackFromAS_GetRecords()
    {
        Login("ana");
        AddClients();
        object parameters = new object[] { "p" };
        // A count of 1 takes only the first row added. The parameters array sent in comes back as
        // "".
        Assert.Equal(new object[] { new object[] { 1, "Ana" } }, appServer.AS_GetRecords("clients", 1, out count, 0, "", ref parameters, ref owner));
        Assert.Equal(1, count);
        Assert.Equal("", parameters);
        Assert.Equal(2, ((object[])appServer.AS_GetRecords("clients", -1, out count, 0, "", ref parameters, ref owner)).Length);
        Assert.Equal(2, count);
        string lines = SlowServerLines(() => Assert.EndsWith(IdleMessage, Assert.Throws<COMException>(() => AddClients()).Message));
        Assert.Single(Regex.Matches(lines, "AS_ApplyUpdates"));
    }

    [Fact]
    public void AS_Execute_KeepsTheParamsThatAS_GetParamsAnswers()
    {
        object parameters = new object[] { "city", "Lima" };
        appServer.AS_Execute("clients", "UPDATE clients SET city = :city", ref parameters, ref owner);
        // AS_Execute keeps its params for each provider, and AS_GetParams answers them for the
        // same provider.
        Assert.Equal(new object[] { "city", "Lima" }, appServer.AS_GetParams("clients", ref owner));
    }

    [Fact]
    public void AS_RowRequest_AnswersTheRowsWithTheSameKey()
    {
        AddClients();
        // Rows match on their first column with Equals, so key 2 gives only Luis's row.
        Assert.Equal(new object[] { new object[] { 2, "Luis" } }, appServer.AS_RowRequest("clients", new object[] { 2 }, 0, ref owner));
    }

    [Fact]
    public void AS_DataRequest_AnswersTheDataWithTheRowCount()
    {
        AddClients();
        // The data comes back with the provider's row count appended: two rows were added.
        Assert.Equal(new object[] { "count", 2 }, appServer.AS_DataRequest("clients", new object[] { "count" }));
    }

    [Fact]
    public void Dispose_ClosesTheChannel()
    {
        ((IDisposable)dispo).Dispose();
        COMException ex = Assert.Throws<COMException>(() => dispo.GenerarRMT(new object[] { 1 }));
        // After Dispose, calls still raise COMException, and its message names
        // ObjectDisposedException.
        Assert.Contains("ObjectDisposedException", ex.Message);
    }

    [Fact]
    public void FailedLogin_ReturnsTheServersText_AndARetryThrowsIt()
    {
        Assert.Equal(1, Login(""));
        Assert.Equal("No user given", error);
        // After a restart, EjecutarSQL retries by logging in again with the empty name. That login
        // fails, and its text becomes the exception message.
        RestartServer();
        Assert.Equal("No user given", Assert.Throws<COMException>(() => dispo.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error)).Message);
    }

    [Fact]
    public void ServerFault_ReachesTheCallerAsCOMExceptionWithItsMessage()
    {
        object parameters = new object[] { "p" };
        COMException ex = Assert.Throws<COMException>(() => appServer.AS_Execute("clients", "", ref parameters, ref owner));
        Assert.Equal("No command given for clients", ex.Message);
    }

    [Fact]
    public void AfterARestart_RetryingMembersLogInAgain_OthersThrowTheIdleMessage()
    {
        Login("ana");
        AddClients();
        RestartServer();
        // EjecutarSQL logs in again as "ana" after the restart; data carrying "ana" shows the new
        // session knows the user.
        Assert.Equal(0, dispo.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
        Assert.Equal(new object[] { "SELECT 1", "ana" }, data);
        RestartServer();
        object parameters = DBNull.Value;
        // AS_GetRecords also gets through after a restart, but the clients added before it are
        // gone with the old session.
        Assert.Empty((object[])appServer.AS_GetRecords("clients", -1, out count, 0, "", ref parameters, ref owner));
        RestartServer();
        // Generic does not log in again, so after a restart it throws with the idle message.
        Assert.EndsWith(IdleMessage, Assert.Throws<COMException>(() => dispo.Generic(new object[] { "x" }, out data)).Message);
    }

    [Fact]
    public void VariantRules_DBNullAndNullBecomeEmptyStrings()
    {
        // DBNull given as the items array reaches the server as one empty string. So Generic
        // counts 1 item, and with no login and no company it answers null, null, "".
        Assert.Equal(1, dispo.Generic(DBNull.Value, out data));
        Assert.Equal(new object[] { null, null, "" }, data);
        Assert.Equal(new object[] { "", 0 }, appServer.AS_DataRequest("clients", DBNull.Value));
        object parameters = DBNull.Value;
        // A null command text and DBNull params reach the server as "" and [""], and params come
        // back to the caller as "".
        Assert.Contains("AS_GetRecords \"clients\" -1 0 \"\" [\"\"]",
            ServerLines(() => appServer.AS_GetRecords("clients", -1, out count, 0, null, ref parameters, ref owner)));
        Assert.Equal("", parameters);
    }
}
