/*
 * Defines the schema step for a database context with two tables and the model it leads to. Up
 * creates configurations and services, each keyed by a Guid id stored as TEXT, then adds a unique
 * index on configurations.name; the index comes last because it needs its table to exist. Down
 * drops both tables, which also removes that index. BuildTargetModel records the entity types
 * behind the tables and maps each property to its column, so properties such as Data and Type
 * reach the columns provider_data and provider_type.
 */
using System;
using LinuxHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace LinuxHost.Migrations
{
    [DbContext(typeof(SystemDbContext))]
    [Migration("20251030174816_Initial")]
    public partial class Initial : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both name (up to 250 characters) and value (up to 4096) are non-null, so a row
            // always carries a value, even an empty string.
            migrationBuilder.CreateTable(
                name: "configurations",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    name = table.Column<string>(type: "TEXT", maxLength: 250, nullable: false),
                    value = table.Column<string>(type: "TEXT", maxLength: 4096, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_configurations", x => x.id);
                });

            // Booleans and ints are both stored as INTEGER here: enabled holds the flag and
            // provider_type the numeric provider kind.
            migrationBuilder.CreateTable(
                name: "services",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    name = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    provider_type = table.Column<int>(type: "INTEGER", nullable: false),
                    provider_data = table.Column<string>(type: "TEXT", maxLength: 4096, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_services", x => x.id);
                });

            // Being unique, this index makes name a lookup key: inserting a second row with an
            // existing name fails at the database.
            migrationBuilder.CreateIndex(
                name: "IX_configurations_name",
                table: "configurations",
                column: "name",
                unique: true);
        }

        /// <summary>
        /// Down undoes Up; dropping configurations takes IX_configurations_name with it, so no
        /// separate index drop is needed.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "configurations");

            migrationBuilder.DropTable(
                name: "services");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "8.0.20");

            // Entity types are named by string here, and each property's column name, type and
            // length repeats the Up definitions so the model and the tables agree.
            modelBuilder.Entity("LinuxHost.Entities.ConfigurationEntity", b =>
                {
                    // ValueGeneratedOnAdd lets Entity Framework Core assign a new Guid on insert
                    // when Id is left unset.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasColumnName("id");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(250)
                        .HasColumnType("TEXT")
                        .HasColumnName("name");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(4096)
                        .HasColumnType("TEXT")
                        .HasColumnName("value");

                    b.HasKey("Id");

                    // Matches the unique index created in Up, so the model also treats Name as
                    // unique.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("configurations", (string)null);
                });

            modelBuilder.Entity("LinuxHost.Entities.ServiceEntity", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasColumnName("id");

                    // The property names differ from the column names here: Data maps to
                    // provider_data, IsEnabled to enabled and Type to provider_type.
                    b.Property<string>("Data")
                        .IsRequired()
                        .HasMaxLength(4096)
                        .HasColumnType("TEXT")
                        .HasColumnName("provider_data");

                    b.Property<bool>("IsEnabled")
                        .HasColumnType("INTEGER")
                        .HasColumnName("enabled");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT")
                        .HasColumnName("name");

                    b.Property<int>("Type")
                        .HasColumnType("INTEGER")
                        .HasColumnName("provider_type");

                    b.HasKey("Id");

                    // Passing a null schema keeps the table in the database's default schema.
                    b.ToTable("services", (string)null);
                });
#pragma warning restore 612, 618
        }
    }
}
