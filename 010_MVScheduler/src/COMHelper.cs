/*
 * Writes and removes the registry entries that make a COM class run as a local server exe, keyed
 * by the type's GUID under HKEY_CLASSES_ROOT\CLSID.
 */
using Microsoft.Win32;
using System;
using SOLRELIO.DortaTro;
using MVScheduler;

namespace MVScheduler
{
  public class COMHelper
  {
    /// <summary>
    /// Use as the 'Register' function in your coclass, passing t as 'System.Type t'.
    /// </summary>
    public static void RegasmRegisterLocalServer (Type t)
    {
      GuardNullType(t, "t");

      // The "B" format gives the braced GUID, e.g. {F7516622-1B4F-4207-A915-7876F6A039EE}; the
      // in-process entry is dropped so COM launches the assembly's file from LocalServer32
      // instead.
      using (var mainKey = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + t.GUID.ToString("B"), true)) {
        mainKey.DeleteSubKeyTree("InprocServer32");
        using (var mainKeySub = mainKey.CreateSubKey("LocalServer32"))
          mainKeySub.SetValue("", t.Assembly.Location, RegistryValueKind.String);
      }
    }

    private static void CreateFDTKey(Microsoft.Win32.RegistryKey mainKey, string strSubKey, string strValue)
    {
        // Sets the subkey's default value and its "409" value to the same string.
        mainKey.CreateSubKey(strSubKey);
        Microsoft.Win32.RegistryKey subKey = mainKey.OpenSubKey(strSubKey, true);
        subKey.SetValue("", strValue);
        subKey.SetValue("409", strValue);
        subKey.Close();
    }

    /// <param name="t">Must be the same value as passed to register</param>
    public static void RegasmUnregisterLocalServer (Type t)
    {
      GuardNullType(t, "t");
      Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + t.GUID.ToString("B"));
    }


    private static void GuardNullType (Type t, string param)
    {
      if (t == null)
        throw new ArgumentException("The CLR type must be specified.", param);
    }
  }
}
