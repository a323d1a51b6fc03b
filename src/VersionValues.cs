/*
 * Static build identifiers: a protocol GUID, the build version string and a resource version that
 * starts empty.
 */
using System;

public class VersionValues
{
    public static Guid ProtocolGuid = new Guid("{cee50350-0dfd-4e75-aa58-8b39766ac0a9}");
    public static string BuildVersion = "1.3.70";
    public static string ResourceVersion = string.Empty;
}
