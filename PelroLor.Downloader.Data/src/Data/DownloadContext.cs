using Microsoft.EntityFrameworkCore;
using PelroLor.Downloader.Data.Models;

namespace PelroLor.Downloader.Data.Data;

/// <summary>
/// The downloader's tables in one SQLite file.
/// </summary>
public class DownloadContext : DbContext {
  private readonly string dbPath;

  public DbSet<DownloadConnection> Connections { get; set; }
  public DbSet<DownloadFile> Files { get; set; }
  public DbSet<DownloadLog> Logs { get; set; }
  public DbSet<DownloadStatus> Statuses { get; set; }
  public DbSet<SystemAccess> SystemAccess { get; set; }
  public DbSet<Credential> Credentials { get; set; }

  public DownloadContext(string dbPath) {
    this.dbPath = dbPath;
  }

  protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) {
    optionsBuilder.UseSqlite($"Data Source={dbPath}");
  }

  protected override void OnModelCreating(ModelBuilder modelBuilder) {
    // Removing a connection removes its downloads; logs are kept by connection id only, as the
    // system writes logs under an id that is no connection.
    modelBuilder.Entity<DownloadConnection>()
      .HasMany(c => c.Files)
      .WithOne(f => f.Connection)
      .HasForeignKey(f => f.DownloadConnectionId)
      .OnDelete(DeleteBehavior.Cascade);
  }
}
