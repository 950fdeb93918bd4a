using LinuxHost.Entities;
using Microsoft.EntityFrameworkCore;

namespace LinuxHost;

/// <summary>
/// The node's own database: configuration values and services; Migrations/Initial.cs gives its schema.
/// </summary>
public class SystemDbContext : DbContext
{
    public SystemDbContext(DbContextOptions<SystemDbContext> options) : base(options)
    {
    }

    public DbSet<ConfigurationEntity> Configurations { get; set; } = null!;

    public DbSet<ServiceEntity> Services { get; set; } = null!;
}
