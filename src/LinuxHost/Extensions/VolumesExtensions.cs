 /*
  * Turns a string into at most 16 bytes by decoding it as Base64 after removing dashes, or by
  * taking its ASCII bytes if that decoding fails.
  */
 using System.Diagnostics.CodeAnalysis;
 
 namespace LinuxHost.Extensions;
 
 [SuppressMessage("ReSharper", "CheckNamespace")]
 public static class VolumesExtensions
 {
     public static byte[] ToByteArray(this string input)
     {
         var b64Repaired = input.Replace("-", "");
         // Pads with '=' to a length divisible by four, e.g. 6 characters become 8.
         while (b64Repaired.Length % 4 != 0)
             b64Repaired += '=';
         
         try
         {
             return Convert.FromBase64String(b64Repaired).Take(16).ToArray();
         }
         catch(Exception)
         {
             return System.Text.Encoding.ASCII.GetBytes(b64Repaired).Take(16).ToArray();
         }
     }
 }
