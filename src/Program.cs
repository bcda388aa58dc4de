using DorbeLio;

var builder = Host.CreateApplicationBuilder(args);
// A no-op outside Windows
builder.Services.AddWindowsService(options => options.ServiceName = "Elravik API Connect");
builder.Services.AddHostedService<Worker>();

builder.Build().Run();
