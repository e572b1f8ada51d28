// Заглушка Microsoft SQL Server для МЦУБ: TDS-сервер на 127.0.0.1:<порт>, данные в памяти процесса.
// Запуск: SqlServer <порт> <сценарий.sql>... — сценарии (App_Data/mcub.sql, bks.sql) выполняются при старте.
using System.Net;
using System.Net.Sockets;
using SqlServerStub;

// Data lives only in memory, never on disk.
var engine = new Engine();
foreach (string script in args.Skip(1))
    engine.RunScript(script);

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine($"SQL Server (заглушка) слушает 127.0.0.1:{args[0]}");
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() =>
    {
        try { using (client) new TdsSession(client, engine).Run(); }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
    }) { IsBackground = true }.Start();
}
