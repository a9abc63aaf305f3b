// Stand-ins for the servers that can't be had here, hosted together until stopped:
// SQL Server (TDS over SQLite) on 127.0.0.1:1433 and the company's API server on 127.0.0.1:8090.
// Usage: dotnet run --project stubs/Servers -- <data dir>
using Servers;

string dataDir = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
Directory.CreateDirectory(dataDir);
new TdsServer(dataDir).Start(1433);
new ApiServer(dataDir).Start(8090);
Console.WriteLine("SQL Server stand-in on 127.0.0.1:1433, API server stand-in on http://127.0.0.1:8090/, data in " + dataDir);
Thread.Sleep(Timeout.Infinite);
