/*
 * Stores outlet print leases as JSON encrypted with Windows DPAPI for the current user, using the
 * file name as extra entropy, so a renamed file no longer decrypts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using POS.Shared.Services;
/// <summary>
/// Load returns an empty list instead of throwing on missing, undecryptable or malformed data; Save
/// writes a unique temp file and moves it over the target, deleting the temp if writing or moving
/// fails.
/// </summary>
internal static class PrintBridgeConnectionCache { public static List<OutletPrintLease> Load(string path){ try { return JsonSerializer.Deserialize<List<OutletPrintLease>>(ProtectedData.Unprotect(File.ReadAllBytes(path),Encoding.UTF8.GetBytes(Path.GetFileName(path)),DataProtectionScope.CurrentUser))??new(); }catch(Exception x) when (x is IOException or UnauthorizedAccessException or CryptographicException or JsonException or PlatformNotSupportedException){return new();} } public static void Save(string path,List<OutletPrintLease> leases){ byte[] c=ProtectedData.Protect(JsonSerializer.SerializeToUtf8Bytes(leases),Encoding.UTF8.GetBytes(Path.GetFileName(path)),DataProtectionScope.CurrentUser); string t=path+"."+Guid.NewGuid().ToString("N")+".tmp"; try{File.WriteAllBytes(t,c);File.Move(t,path,true);}finally{if(File.Exists(t)) File.Delete(t);} } }
