 using System.ComponentModel.DataAnnotations;
 using System.ComponentModel.DataAnnotations.Schema;
 using HostDefinition.Services;
 
 namespace LinuxHost.Entities;
 
 /// <summary>
 /// Entity representing a service in the database
 /// </summary>
 [Table("services")]
 public class ServiceEntity
 {
     /// <summary>
     /// Unique identifier of the service in the database
     /// </summary>
     [Column("id")]
     [Key]
     public Guid Id { get; set; }
     
     /// <summary>
     /// Whether this service is currently enabled for monitoring
     /// </summary>
     [Column("enabled")]
     public bool IsEnabled { get; set; }
     
     /// <summary>
     /// Name of the service
     /// </summary>
     [Column("name")]
     [MaxLength(100)]
     public string Name { get; set; } = String.Empty;
     
     /// <summary>
     /// Type of the source the service provider retrieves data from
     /// </summary>
     [Column("provider_type")]
     public EServiceProviderType Type { get; set; }
     
     /// <summary>
     /// Data of the service in the JSON format appropriate for the <see cref="HostDefinition.Services.IServiceProvider"/> implementation for a given type
     /// </summary>
     [Column("provider_data")]
     [MaxLength(4096)]
     public string Data { get; set; } = String.Empty;
 }
