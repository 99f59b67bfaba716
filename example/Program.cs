// Plays the COM client's part: Example.exe HOST PORT USER PASSWORD
using System;
using System.Runtime.InteropServices;
using KNmCgrcaBD;

class Program
{
    static void Main(string[] args)
    {
        var gateway = new KNmCgrca();
        try
        {
            // Fewer than four arguments throw IndexOutOfRangeException here or at the login, and
            // the catch below handles only COMException.
            gateway.Set_Appserver(args[0], args[1]);
            object data;
            string error;
            // The user and password travel as one object array; a nonzero result leaves the reason
            // in error.
            int result = gateway.ProgramLogin(new object[] { args[2], args[3] }, out data, out error);
            Console.WriteLine("ProgramLogin: " + result);
            if (result != 0)
            {
                Console.WriteLine(error);
                return;
            }
            Console.WriteLine("BuscarFechaServidor: " + gateway.BuscarFechaServidor());
            Midas.IAppServer appServer = gateway;
            // Provider names arrive as one object holding a string, one name a line.
            foreach (var provider in ((string)appServer.AS_GetProviderNames()).Split('\n'))
            {
                int recsOut;
                object parameters = DBNull.Value, ownerData = null;
                // Count -1 reads every row, and an empty CommandText reads the whole provider.
                var rows = appServer.AS_GetRecords(provider, -1, out recsOut, 0, "", ref parameters, ref ownerData);
                Console.WriteLine(provider + " (" + recsOut + " rows)\n" + rows);
            }
            // Reached only on success: the early return and any COMException skip Dispose.
            gateway.Dispose();
        }
        catch (COMException ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
}
