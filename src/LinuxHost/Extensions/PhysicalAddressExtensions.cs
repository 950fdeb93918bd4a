 /*
  * Derives a Guid from a hardware address: its first six bytes lead the Guid and the remaining ten
  * stay zero.
  */
 using System.Diagnostics.CodeAnalysis;
 using System.Net.NetworkInformation;
 
 namespace LinuxHost.Extensions;
 
 [SuppressMessage("ReSharper", "CheckNamespace")]
 [SuppressMessage("ReSharper", "InconsistentNaming")]
 public static class PhysicalAddressExtensions
 {
     public static Guid ToGuid(this PhysicalAddress address)
     {
         var guidBytes = new byte[16];
         // Reads exactly six bytes, so any longer address is cut to its first six.
         Array.Copy(address.GetAddressBytes(),guidBytes,6);
         
         return new Guid(guidBytes);
     }
 }
