/*
 * Each test gets a fresh instance, which starts the AppServer stub on a free loopback port, points
 * a KNmCgrca gateway at it, and aborts the host in Dispose. Tests log in through the gateway, call
 * its COM-facing members and Midas.IAppServer members, and check the values and errors that reach
 * a COM caller. The TimeOut helper forces a client-side timeout on a call that the server still
 * finishes, then reconnects and logs in again. The in-memory database is static in the stub, so
 * tables such as rmt and salidas keep rows across tests in one process.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmCgrcaBD;
using Xunit;

public class KNmCgrcaTests : IDisposable
{
    readonly int port;
    ServiceHost host;
    readonly KNmCgrca gateway = new KNmCgrca();
    /// <summary>
    /// Counting to 5,000,000 keeps the server busy long enough for the 0.2 s OperationTimeout set
    /// in TimeOut to fire.
    /// </summary>
    const string Slow = "WITH RECURSIVE c(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM c WHERE i < 5000000) SELECT count(*) FROM c";

    public KNmCgrcaTests()
    {
        // Port 0 lets the OS choose a free port, which is read and then released so the service
        // host can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = AppServer.AppServer.Open(port);
        gateway.Set_Appserver("localhost", port.ToString());
    }

    public void Dispose()
    {
        host.Abort();
    }

    object[] Login(string user = "ana")
    {
        object data;
        string error;
        Assert.Equal(0, gateway.ProgramLogin(new object[] { user, "secret" }, out data, out error));
        return (object[])data;
    }

    /// <summary>Makes the next call time out while the server still runs it, then signs in again.</summary>
    void TimeOut(Action call)
    {
        // Reads the gateway's private field com by reflection; if that field is renamed, GetField
        // gives null and GetValue throws.
        var channel = (IContextChannel)typeof(KNmCgrca).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gateway);
        channel.OperationTimeout = TimeSpan.FromSeconds(0.2);
        Assert.Contains("TimeoutException", Assert.Throws<COMException>(call).Message);
        // The new channel opens a new per-session server instance whose user is null, so Login
        // must run again before further calls.
        gateway.Set_Appserver("localhost", port.ToString());
        Login();
    }

    [Fact]
    public void ProgramLogin_ReturnsTheUser_OrTheServersTextWithoutPassword()
    {
        Assert.Equal("ana", Login()[0]);
        object data;
        string error;
        Assert.Equal(1, gateway.ProgramLogin(new object[] { "ana", "" }, out data, out error));
        Assert.Equal("User and password are required", error);
    }

    [Fact]
    public void AppServerCalls_WriteAndReadATable()
    {
        Login();
        object none, ownerData = null, parameters = DBNull.Value;
        string error;
        int count;
        gateway.EjecutarSQL(new object[] { "CREATE TABLE items (code, name)" }, out none, out error);
        Midas.IAppServer appServer = gateway;
        // The row "4" has one value for a two-column table, so its insert fails and ErrorCount is
        // 1; the server's null result reaches the caller as DBNull.Value.
        Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("items", "1;pen\n2;ink\n3;cap\n4", 0, out count, ref ownerData));
        Assert.Equal(1, count);
        // Count 2 stops after two rows, and a null CommandText still reads the whole table; the
        // next assertion shows "" written back into the ref parameters.
        Assert.Equal("1;pen\n2;ink", appServer.AS_GetRecords("items", 2, out count, 0, null, ref parameters, ref ownerData));
        Assert.Equal(2, count);
        Assert.Equal("", parameters);
        parameters = new object[] { "ink" };
        Assert.Equal("2;ink", appServer.AS_GetRecords("items", -1, out count, 0, "SELECT * FROM items WHERE name = ?", ref parameters, ref ownerData));
        Assert.Equal("", parameters);
        // The row is looked up by the first column, code, so "3" finds cap.
        Assert.Equal("3;cap", appServer.AS_RowRequest("items", "3", 0, ref ownerData));
        Assert.Equal("code;name", appServer.AS_GetParams("items", ref ownerData));
        Assert.Contains("items", ((string)appServer.AS_GetProviderNames()).Split('\n'));
        // Codes 1 and 3 both exist, giving 2; after pen, code 1, is deleted, the same request
        // gives 1.
        Assert.Equal(2, appServer.AS_DataRequest("items", new object[] { "1", "3" }));
        parameters = "pen";
        appServer.AS_Execute("items", "DELETE FROM items WHERE name = ?", ref parameters, ref ownerData);
        Assert.Equal(1, appServer.AS_DataRequest("items", new object[] { "1", "3" }));
        gateway.EjecutarSQL(new object[] { "CREATE VIEW slow AS " + Slow }, out none, out error);
        // The trigger runs the slow view after every insert into items, so the next
        // AS_ApplyUpdates outlasts the timeout.
        gateway.EjecutarSQL(new object[] { "CREATE TRIGGER slow_items AFTER INSERT ON items BEGIN SELECT * FROM slow; END" }, out none, out error);
        TimeOut(() => appServer.AS_ApplyUpdates("items", "5;pad", 0, out count, ref ownerData));
        // The timed-out insert still completed on the server, so code 5 is found after
        // reconnecting.
        Assert.Equal(1, appServer.AS_DataRequest("items", new object[] { "5" }));
    }

    [Fact]
    public void ProgramCalls_ReachTheUsersSession()
    {
        Login("luis");
        object data;
        string error;
        Assert.Equal(2, gateway.Generic(new object[] { "a", 5 }, out data));
        Assert.Equal(new object[] { "a", "5" }, data);
        // A lone DBNull.Value still yields one element, an empty string.
        Assert.Equal(1, gateway.Generic(DBNull.Value, out data));
        Assert.Equal(new object[] { "" }, data);
        Assert.InRange(gateway.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        gateway.AsignaEmpresa(new object[] { "ACME" });
        gateway.ActualizarSalidas("NM001");
        // ActualizarSalidas stored the program code with this session's user and the company set
        // just before.
        Assert.Equal(0, gateway.EjecutarSQL(new object[] { "SELECT programa, empresa FROM salidas WHERE usuario = ?", "luis" }, out data, out error));
        Assert.Equal(new object[] { "NM001;ACME" }, data);
        gateway.BuscarPathProgramaArreglo(new object[] { "NM001" }, "-p", "A", "luis", out data);
        Assert.Equal(new object[] { "NM001.exe -p A luis" }, data);
        // GenerarRMT returns the row count of rmt, so two calls differ by one whatever earlier
        // tests inserted.
        Assert.Equal(gateway.GenerarRMT(new object[] { "x", 1 }) + 1, gateway.GenerarRMT(new object[] { "y", 2 }));
        Assert.Equal(1, gateway.EjecutarSQL(new object[] { "SELEC 1" }, out data, out error));
        Assert.Contains("syntax error", error);
        gateway.EjecutarSQL(new object[] { "CREATE TABLE once (n)" }, out data, out error);
        TimeOut(() => gateway.EjecutarSQL(new object[] { "INSERT INTO once " + Slow }, out data, out error));
        gateway.EjecutarSQL(new object[] { "SELECT count(*) FROM once" }, out data, out error);
        // One row shows the insert that timed out on the client ran to completion on the server.
        Assert.Equal(new object[] { "1" }, data);
    }

    [Fact]
    public void AS_GetRecords_LogsInAgainWhenTheServerDroppedTheSession()
    {
        // Element 1 is the server's login counter, which every successful ProgramLogin raises.
        int logins = (int)Login()[1];
        // Restarting the host drops the gateway's session; the AS_GetRecords below only works if
        // the gateway logs in again, which raises the counter once, and the second gateway's login
        // raises it once more, giving logins + 2.
        host.Close();
        host = AppServer.AppServer.Open(port);
        object ownerData = null, parameters = DBNull.Value;
        int count;
        ((Midas.IAppServer)gateway).AS_GetRecords("rmt", 0, out count, 0, "", ref parameters, ref ownerData);
        var other = new KNmCgrca();
        other.Set_Appserver("localhost", port.ToString());
        object data;
        string error;
        other.ProgramLogin(new object[] { "eva", "secret" }, out data, out error);
        Assert.Equal(logins + 2, ((object[])data)[1]);
    }

    [Fact]
    public void Failures_ReachTheCallerAsCOMException()
    {
        object data;
        string error;
        // Without a login the server's fault text comes through inside the COMException message.
        Assert.Contains("A login is needed", Assert.Throws<COMException>(() => gateway.BuscarFechaServidor()).Message);
        // A plain string in place of the object array is rejected with a COMException.
        Assert.Throws<COMException>(() => gateway.ProgramLogin("ana", out data, out error));
        Login();
        host.Abort();
        // Once the host is gone, the message starts with the .NET exception type name.
        Assert.Matches(@"^System\.[\w.]+Exception", Assert.Throws<COMException>(() => gateway.Generic(new object[] { "a" }, out data)).Message);
    }

    [Fact]
    public void Dispose_ClosesTheChannel()
    {
        Login();
        gateway.Dispose();
        object data;
        // After Dispose the channel is closed, so even a plain call fails as a COMException.
        Assert.Throws<COMException>(() => gateway.Generic(new object[] { "a" }, out data));
    }
}
