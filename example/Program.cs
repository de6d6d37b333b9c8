// Plays the part of the COM client: creates KNmSrest, points it at the app server, logs in and
// asks for the server's date. Usage: Example.exe HOST PORT USER PASSWORD
using System;
using KNmSrestBD;

class Program
{
    static void Main(string[] args)
    {
        using (var server = new KNmSrest())
        {
            server.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int result = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("Login result: " + result + ", error: " + error);
            if (result == 0)
                Console.WriteLine("Server date: " + server.BuscarFechaServidor());
        }
    }
}
