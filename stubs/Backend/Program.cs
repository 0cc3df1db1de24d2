// Stand-in for the app's API server: `dotnet run --project stubs/Backend [--urls http://127.0.0.1:PORT]`.
var app = Backend.BackendServer.Create(args);
await app.StartAsync();
Console.WriteLine($"Backend stand-in listening on {Backend.BackendServer.Address(app)}");
await app.WaitForShutdownAsync();
