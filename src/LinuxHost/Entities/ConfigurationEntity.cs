 using System.ComponentModel.DataAnnotations;
 using System.ComponentModel.DataAnnotations.Schema;
 using System.Diagnostics.CodeAnalysis;
 using Microsoft.EntityFrameworkCore;
 
 namespace LinuxHost.Entities;
 
 [SuppressMessage("ReSharper", "InconsistentNaming")]
 [SuppressMessage("ReSharper", "CheckNamespace")]
 [Index(nameof(Name), IsUnique = true)]
 [Table("configurations")]
 public class ConfigurationEntity
 {
     /// <summary>
     /// ID of the configuration object
     /// </summary>
     [Column("id")]
     [Key]
     public Guid Id { get; set; }
     
     /// <summary>
     /// Name of the configuration option
     /// </summary>
     [Column("name")]
     [MaxLength(250)]
     public string Name { get; set; } = String.Empty;
     
     /// <summary>
     /// Value of the configuration option
     /// </summary>
     [Column("value")]
     [MaxLength(4096)]
     public string Value { get; set; } = String.Empty;
 }
