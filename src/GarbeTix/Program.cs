/*
 * Configures and runs an ASP.NET Core web host. It picks the cluster node implementation for the
 * current OS, either Linux or macOS, and stops with a HostException on any other OS. It registers
 * that node as a singleton, binds authorization options, adds the identity provider, token and
 * authentication services, and sets up controllers with Swagger. It then builds and starts the
 * request pipeline.
 */
using System.Runtime.InteropServices;
using AppleHost;
using HostDefinition;
using HostDefinition.Cluster;
using HostDefinition.Services;
using JsonWebTokens;
using LinuxHost;
using ManagementServiceControl;
using Microsoft.Extensions.Options;
using NLog.Web;
using GarbeTix.IdentityProviders;
using GarbeTix.Services;

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseNLog();

IClusterNode? node = null;

if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
    node = new LinuxNode(default);
else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
    node = new AppleNode(default);

if (node is null)
    throw new HostException("Unsupported OS platform");

// The same node instance is shared by every consumer, including the EldalinOne wrapper built from
// it.
builder.Services.AddSingleton(node);
builder.Services.AddSingleton(new EldalinOne(node));

builder.Services.Configure<AuthorizationOptions>(builder.Configuration.GetSection("Authorization"));
// Exposes the bound "Authorization" section as the interface. Being a singleton, it is read once,
// on first resolution.
builder.Services.AddSingleton<IAuthorizationOptions>(sp =>
    sp.GetRequiredService<IOptions<AuthorizationOptions>>().Value);
builder.Services.AddSingleton<IIdProviderFactory, IdProviderFactory>();
builder.Services.AddScoped<ITokenGenerator, TokenGenerator>();
builder.Services.AddScoped<IAuthenticationService, AuthenticationService>();

builder.Services.AddHttpClient();

builder.Services.AddControllers();

builder.Services.AddEndpointsApiExplorer();
builder.Services.AddSwaggerGen();
builder.Logging.SetMinimumLevel(LogLevel.Warning);

var app = builder.Build();

// NLog loads its configuration from appsettings only after the host is built.
NLog.LogManager.Setup().LoadConfigurationFromAppSettings();
// Swagger and its UI are served only in the Development environment.
if (app.Environment.IsDevelopment())
{
    app.UseSwagger();
    app.UseSwaggerUI();
}

app.UseHttpsRedirection();

app.UseAuthorization();

app.MapControllers();

app.Run();
