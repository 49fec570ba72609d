// Part of the stand-in for the app's host and backend. Start:
//   dotnet run --project stubs/PelroNiaServer --urls http://127.0.0.1:5080
PelroNiaServer.Server.Create(args).Run();
