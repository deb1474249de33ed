// Stand-in for the product's API server: answers only the paths the client calls, from in-memory state.
// 运行：dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5080
ApiServer.ApiServerHost.Build(args).Run();
