/*
 * Before the first scene loads, copies the current user's Windows preference key stored under
 * OldName to the key for the current product name, so earlier settings carry over to the new name.
 * Migrate hands the company and product names to CopyWindowsPreferences. Any failure other than a
 * missing registry library is logged, and the app quits. The copy is built in a staging key and
 * renamed into place only once it is complete.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Jaltador;

static class ProductNameMigration
{
    /// <summary>
    /// Copies to a side file and then moves it into place, so target only appears once the copy is
    /// complete; it does nothing when source is missing or target already exists.
    /// </summary>
    static void CopyFile(string source, string target)
    {
        if (!System.IO.File.Exists(source) || System.IO.File.Exists(target)) return;
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
        System.IO.File.Copy(source, target + ".migrating", true);
        System.IO.File.Move(target + ".migrating", target);
    }

    const string OldName = "شهرزاد";
    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    static extern int RegOpenKeyEx(IntPtr root, string name, uint options, int access, out IntPtr key);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    static extern int RegCreateKeyEx(IntPtr root, string name, int reserved, string kind, uint options, int access, IntPtr security, out IntPtr key, out int disposition);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    static extern int RegCopyTree(IntPtr source, string name, IntPtr target);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    static extern int RegRenameKey(IntPtr root, string oldName, string newName);

    [DllImport("advapi32.dll")]
    static extern int RegCloseKey(IntPtr key);

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Migrate()
    {
        try { CopyWindowsPreferences(Application.companyName, OldName, Application.productName); }
        // Without the registry library, as on platforms other than Windows, there is nothing to
        // carry over.
        catch (DllNotFoundException) { }
        catch (Exception e)
        {
            Debug.LogError("Could not preserve previous app preferences: " + e.Message);
            // Asks the player to exit with code 1, then rethrows the exception.
            Application.Quit(1);
            throw;
        }
    }

    internal static void CopyWindowsPreferences(string company, string oldName, string newName)
    {
        if (oldName == newName) return;
        // Predefined current-user registry root; the results below are Win32 codes, where 0 is
        // success and 2 means the key was not found.
        var user = new IntPtr(unchecked((int)0x80000001));
        IntPtr old = IntPtr.Zero, existing = IntPtr.Zero, parent = IntPtr.Zero, staging = IntPtr.Zero;
        string parentPath = "Software\\" + company;
        try
        {
            int result = RegOpenKeyEx(user, parentPath + "\\" + newName, 0, 0x20019, out existing);
            // If preferences already exist under the new name, nothing is overwritten.
            if (result == 0) return;
            if (result != 2) throw new System.IO.IOException("Preference lookup: " + result);
            result = RegOpenKeyEx(user, parentPath + "\\" + oldName, 0, 0x20019, out old);
            if (result == 2) return;
            if (result != 0) throw new System.IO.IOException("Previous preferences: " + result);
            result = RegOpenKeyEx(user, parentPath, 0, 0xf003f, out parent);
            if (result != 0) throw new System.IO.IOException("Preference parent: " + result);
            string temporary = newName + ".migrating";
            // Creates, or opens if it is already there, a sibling key named newName plus
            // ".migrating". The tree is copied into it first, so newName only appears after a full
            // copy.
            result = RegCreateKeyEx(parent, temporary, 0, null, 0, 0xf003f, IntPtr.Zero, out staging, out _);
            if (result != 0) throw new System.IO.IOException("Preference staging: " + result);
            result = RegCopyTree(old, null, staging);
            if (result != 0) throw new System.IO.IOException("Preference copy: " + result);
            // Closed and zeroed here so the finally block does not close it a second time.
            RegCloseKey(staging); staging = IntPtr.Zero;
            result = RegRenameKey(parent, temporary, newName);
            if (result != 0) throw new System.IO.IOException("Preference commit: " + result);
        }
        finally
        {
            foreach (var key in new[] { old, existing, parent, staging }) if (key != IntPtr.Zero) RegCloseKey(key);
        }
    }
}
