using Microsoft.Win32;

using SharpShell.Attributes;
using SharpShell.Extensions;
using SharpShell.ServerRegistration;

using System;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;

namespace Talnotix.Drive.Common.Utilities
{
  /// <summary>
  /// The ShellRegistrationHelper class allows manipulating with shell registrations.
  /// </summary>
  [ExcludeFromCodeCoverage]
  public static class ShellRegistrationHelper
  {
    #region Shell Icon Overlay Handler Extension Registration

    /// <summary>
    /// The registry key name for shell icon overlay handlers.
    /// </summary>
    private const string ShellIconOverlayIdentifiersKey =
      @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers";

    /// <summary>
    /// Indicates whether a warning has been output about a high number
    /// of shell icon overlay handlers.
    /// </summary>
    private static volatile bool ShellIconOverlayIdentifiersWarningLogged = false;

    #endregion

    /// <summary>
    /// Installs a shell extension.
    /// </summary>
    public static void InstallShellExtension(string path)
    {
      // Installing a missing file throws, while uninstalling one returns silently.
      if (!File.Exists(path))
      {
        throw new FileNotFoundException($"'{path}' path was not found.");
      }

      // Make sure the ShellIconOverlay key exists for our usage.
      MakeSureShellIconOverlayKeyExists(RegistrationType.OS32Bit);

      if (Environment.Is64BitOperatingSystem)
        MakeSureShellIconOverlayKeyExists(RegistrationType.OS64Bit);

      // Each exported server is registered in the 32-bit view first and then, on a 64-bit OS, in
      // the 64-bit view; a failure on the 32-bit step leaves the 64-bit view untouched.
      SetupShellExtension(path, serverType =>
      {
        // Register the dll for both 32-bit or 64-bit entries.
        InstallServer(serverType, RegistrationType.OS32Bit, path);
        // InstallServer writes the class keys first, and RegisterServer then adds the
        // type-specific entries that depend on them.
        ServerRegistrationManager.RegisterServer(serverType, RegistrationType.OS32Bit);

        // Only register a 64-bit dll on a 64-bit OS.
        if (Environment.Is64BitOperatingSystem)
        {
          InstallServer(serverType, RegistrationType.OS64Bit, path);
          ServerRegistrationManager.RegisterServer(serverType, RegistrationType.OS64Bit);
        }
      });
    }

    /// <summary>
    /// Uninstalls a shell extension.
    /// </summary>
    public static void UninstallShellExtension(string path)
    {
      // With the file gone its exports cannot be enumerated, so registry entries it left behind
      // stay in place.
      if (!File.Exists(path))
      {
        // Couldn't find the file.
        return;
      }

      // Unregistration runs before uninstall in each view, so the type-specific entries go before
      // the class keys they refer to.
      SetupShellExtension(path, serverType =>
      {
        // Unregister for both 32-bit or 64-bit entries.
        ServerRegistrationManager.UnregisterServer(serverType, RegistrationType.OS32Bit);
        ServerRegistrationManager.UninstallServer(serverType, RegistrationType.OS32Bit);

        // Only unregister a 64-bit dll on a 64-bit OS.
        if (Environment.Is64BitOperatingSystem)
        {
          ServerRegistrationManager.UnregisterServer(serverType, RegistrationType.OS64Bit);
          ServerRegistrationManager.UninstallServer(serverType, RegistrationType.OS64Bit);
        }
      });
    }

    /// <summary>
    /// Gets the shell icon overlay handler extension names that are currently registered.
    /// </summary>
    /// <returns>
    /// The shell icon overlay handler extension names that are currently registered.
    /// </returns>
    public static string[] GetRegisteredShellIconOverlayHandlerNames()
    {
      // A missing key gives an empty array instead of null.
      using (var identifiers = Registry.LocalMachine.OpenSubKey(ShellIconOverlayIdentifiersKey))
        return identifiers?.GetSubKeyNames() ?? Array.Empty<string>();
    }

    /// <summary>
    /// Gets the required space prefix length.
    /// </summary>
    /// <param name="skipPrefix">The skip prefix.</param>
    /// <returns>
    /// The length of the required space prefix.
    /// </returns>
    private static int GetRequiredSpacePrefixLength(string skipPrefix)
    {
      var keyNames = GetRegisteredShellIconOverlayHandlerNames();
      // Picks the ordinally smallest space-prefixed name that is not our own (names containing
      // skipPrefix are ignored, so re-registering does not keep growing our own prefix). Keys are
      // read from the default registry view of this process, not the view being registered.
      var reservedKeyName = keyNames
        .Where(k => k.StartsWith(" ", StringComparison.Ordinal)
           && !k.Contains(skipPrefix))
        .OrderBy(k => k, StringComparer.Ordinal)
        .FirstOrDefault();

      int spacePrefixLength = 1;

      if (!string.IsNullOrEmpty(reservedKeyName))
      {
        // Adds the count of that key's leading spaces to the base of one, so the result is one
        // space longer than the current front runner.
        spacePrefixLength +=
          reservedKeyName.ToCharArray().TakeWhile(c => c == ' ').Count();
      }

      // Clamped to at least 2 and at most MaximumSpacePrefixLengthAllowedByWindows. With no other
      // space-prefixed key the result is 2; if the first such key starts with 3 spaces, 1 + 3 = 4
      // spaces are used, so our name sorts ahead of it.
      return Math.Max(
        2, Math.Min(MaximumSpacePrefixLengthAllowedByWindows, spacePrefixLength));
    }

    /// <summary>
    /// Gets the high priority overlay key name,
    /// by prepending spaces to its registered name.
    /// </summary>
    /// <param name="skipPrefix">The skip prefix.</param>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    private static string GetHighPriorityOverlayKeyName(string skipPrefix, string name)
    {
      return new string(' ', GetRequiredSpacePrefixLength(skipPrefix)) + name;
    }

    /// <summary>
    /// The maximum space prefix length allowed by Windows.
    /// </summary>
    private const int MaximumSpacePrefixLengthAllowedByWindows = 20;

    /// <summary>
    /// Setups the shell extension.
    /// </summary>
    /// <param name="path">The file path.</param>
    /// <param name="setupAction">The setup action.</param>
    private static void SetupShellExtension(
      string path, Action<ISharpShellServer> setupAction)
    {
      // We need to create a new temporary host domain for this task and assembly.
      var domain = AppDomain.CreateDomain(Guid.NewGuid().ToString());

      // The assembly is loaded into the current domain, not the new one, so unloading the new
      // domain does not unload it.
      try
      {
        // Create an assembly name with a codebase path for the assembly.
        var assemblyName = new AssemblyName
        { CodeBase = path };

        // Load the assembly into a new catalog.
        using (var catalog = new AssemblyCatalog(Assembly.Load(assemblyName)))
          using (var container = new CompositionContainer(catalog))
          {
            // Get the exports.
            var lazyExports = container.GetExports<ISharpShellServer>().ToArray();

            // Exports are released even if an action throws partway, and an action exception stops
            // the remaining servers from being processed.
            try
            {
              // Invoke the actions.
              foreach (var lazyExport in lazyExports)
                setupAction(lazyExport.Value);
            }
            finally
            {
              // Release the exports.
              foreach (var lazyExport in lazyExports)
                container.ReleaseExport(lazyExport);
            }
          }
      }
      finally
      {
        // Unload the domain.
        AppDomain.Unload(domain);

        // SharpShell - cleanup.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
      }
    }

    #region Install Helpers

    private const string KeyName_Classes = "CLSID";
    private const string KeyName_InProc32 = "InprocServer32";
    private const string KeyValue_NetFrameworkServer = "mscoree.dll";
    private const string KeyName_ThreadingModel = "ThreadingModel";
    private const string KeyName_Assembly = "Assembly";
    private const string KeyName_Class = "Class";
    private const string KeyName_RuntimeVersion = "RuntimeVersion";
    private const string KeyName_CodeBase = "CodeBase";

    // Installation
    /// <summary>
    /// Ensures the ShellIconOverlayIdentifiers key exists for updating later.
    /// </summary>
    /// <param name="registrationType">Registration type (for 32/64 bit).</param>
    /// <exception cref="System.InvalidOperationException">Cannot create ShellIconOverlay</exception>
    private static void MakeSureShellIconOverlayKeyExists(
      RegistrationType registrationType)
    {
      // The overlay key must exist in each view before registration, because the register function
      // throws when it cannot open it.
      using (var root = registrationType == RegistrationType.OS64Bit ?
               RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64) :
               RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
      {
        using (var registryKey = root.OpenSubKey(
                 ShellIconOverlayIdentifiersKey,
                 RegistryKeyPermissionCheck.ReadWriteSubTree,
                 RegistryRights.QueryValues
                 | RegistryRights.CreateSubKey
                 | RegistryRights.EnumerateSubKeys))
        {
          if (registryKey == null)
          {
            // CreateSubKey also succeeds when the key already exists, so a race with another
            // installer does not fail here.
            using (var newKey = root.CreateSubKey(ShellIconOverlayIdentifiersKey,
                             RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
              // MSDN notes: If createSubKey deals with already existing subkey
              // it finishes successfully in case of security policies does
              // not prevent doing that.
            }
          }
        }
      }
    }

    /// <summary>
    /// Installs the server.
    /// </summary>
    /// <param name="server">The server to install.</param>
    /// <param name="serverType">The server type.</param>
    /// <param name="codeBase">The code base.</param>
    private static void InstallServer(
      ISharpShellServer server, RegistrationType serverType, string codeBase)
    {
      // If we're already registered, uninstall.
      if (ServerRegistrationManager.GetServerRegistrationInfo(server, serverType)
        != null)
        ServerRegistrationManager.UninstallServer(server, serverType);

      // Open the CLSID key of HKCR.
      using (var clsidKey
        = OpenClassesKey(serverType, RegistryKeyPermissionCheck.ReadWriteSubTree))
      {
        // Create our server entry.
        using (var serverKey = clsidKey.CreateSubKey(server.ServerClsid.ToRegistryString()))
        {
          if (serverKey == null)
            throw new InvalidOperationException("Cannot create server key.");

          // Set the default display name.
          if (!string.IsNullOrEmpty(server.DisplayName))
            serverKey.SetValue(null, server.DisplayName, RegistryValueKind.String);

          // Create InProcServer32.
          using (var inProc32Key = serverKey.CreateSubKey(KeyName_InProc32))
          {
            if (inProc32Key == null)
              throw new InvalidOperationException("Cannot create InProc32 key.");

            // Set the .NET CLR as the surrogate for running the server.
            inProc32Key.SetValue(null, KeyValue_NetFrameworkServer);

            // Create some important variables.
            string assemblyVersion = server.GetType().Assembly.GetName().Version.ToString();
            string assemblyFullName = server.GetType().Assembly.FullName;
            string className = server.GetType().FullName;
            // FullName is null for generic type parameters and some constructed generic types;
            // such a server cannot be registered.
            if (className == null)
            {
              throw new ArgumentNullException(nameof(className));
            }
            string runtimeVersion = server.GetType().Assembly.ImageRuntimeVersion;

            // Set the assembly for the surrogate to find.
            inProc32Key.SetValue(KeyName_Assembly, assemblyFullName);
            inProc32Key.SetValue(KeyName_Class, className);
            inProc32Key.SetValue(KeyName_RuntimeVersion, runtimeVersion);

            // Set the threading model to both.
            inProc32Key.SetValue(KeyName_ThreadingModel, "Both");

            // If the code base is set, set that too.
            if (!string.IsNullOrEmpty(codeBase))
              inProc32Key.SetValue(KeyName_CodeBase, codeBase);

            // A per-version subkey repeats the surrogate values so the CLR can find the matching
            // assembly version.
            using (var inProcServerVersionKey = inProc32Key.CreateSubKey(assemblyVersion))
            {
              if (inProcServerVersionKey == null)
                throw new InvalidOperationException("Cannot create assembly version key.");

              // Set the assembly for the surrogate to find.
              inProcServerVersionKey.SetValue(KeyName_Assembly, assemblyFullName);
              inProcServerVersionKey.SetValue(KeyName_Class, className);
              inProcServerVersionKey.SetValue(KeyName_RuntimeVersion, runtimeVersion);

              // If the code base is set, set that too.
              if (!string.IsNullOrEmpty(codeBase))
                inProcServerVersionKey.SetValue(KeyName_CodeBase, codeBase);
            }
          }
        }
      }
    }

    /// <summary>
    /// Opens the classes key (wrapping sub key open failures with more meaningful exceptions).
    /// </summary>
    /// <param name="registrationType">Registration type (for 32/64 bit).</param>
    /// <param name="permissions">Registry permissions.</param>
    /// <returns>The Classes Key.</returns>
    /// <exception cref="System.InvalidOperationException">Cannot open classes.</exception>
    private static RegistryKey OpenClassesKey(
      RegistrationType registrationType, RegistryKeyPermissionCheck permissions)
    {
      // These rights cover query and enumeration only; subkey creation then relies on the
      // permission check mode passed in.
      var key = OpenClassesRoot(registrationType).OpenSubKey(KeyName_Classes, permissions,
        RegistryRights.QueryValues
        | RegistryRights.EnumerateSubKeys
        | RegistryRights.ReadPermissions);

      if (key == null)
        throw new InvalidOperationException("Cannot open classes.");
      return key;
    }

    /// <summary>
    /// Opens the classes root key.
    /// </summary>
    /// <param name="registrationType">Registration type (for 32/64 bit).</param>
    /// <returns>The Classes Root Key.</returns>
    private static RegistryKey OpenClassesRoot(RegistrationType registrationType)
    {
      return registrationType == RegistrationType.OS64Bit
        ? RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64)
        : RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32);
    }
    #endregion

    /// <summary>
    /// The ShellIconOverlayHandler registration function.
    /// </summary>
    public static void ShellIconOverlayHandlerRegisterFunction(Type serverType,
      RegistrationType registrationType, string skipPrefix, Action<string> logAction)
    {
      string registeredName = RegistrationNameAttribute.
        GetRegistrationNameOrTypeName(serverType);

      using (var root = registrationType == RegistrationType.OS64Bit ?
               RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64) :
               RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
      {
        using (var registryKey = root.OpenSubKey(
                 ShellIconOverlayIdentifiersKey,
                 RegistryKeyPermissionCheck.ReadWriteSubTree,
                 RegistryRights.QueryValues
                 | RegistryRights.CreateSubKey
                 | RegistryRights.EnumerateSubKeys))
        {
          if (registryKey == null)
          {
            throw new InvalidOperationException(
              "Cannot open the ShellIconOverlayIdentifiers key.");
          }

          // The count check and warning run at most once per process, because the flag is set
          // whether or not a warning was written; later registrations skip it even in the other
          // registry view.
          if (!ShellIconOverlayIdentifiersWarningLogged)
          {
            int existingOverlaysCount = registryKey.GetSubKeyNames().Length;

            // The warning fires from 8 existing handlers, which is below the 15-overlay limit
            // quoted in the message, so it appears before the limit is reached.
            if (existingOverlaysCount >= 8)
            {
              logAction.Invoke(
                $"There are {existingOverlaysCount} already registered overlay handlers in the system.\r\n" +
                $"Some of them may not work due to hardcoded Windows limit (maximum 15 overlays).\r\n" +
                $"Registered extensions:\r\n" +
                $"'{string.Join("'\r\n'", registryKey.GetSubKeyNames())}'");
            }

            ShellIconOverlayIdentifiersWarningLogged = true;
          }

          // The key name begins with spaces so it sorts ahead of other handlers; the spaces are
          // computed freshly on each call from the keys present at that moment.
          string keyName = GetHighPriorityOverlayKeyName(skipPrefix, registeredName);

          using (var registeredNameKey = registryKey.CreateSubKey(keyName))
          {
            if (registeredNameKey == null)
              throw new InvalidOperationException(
                "Cannot create the key for the overlay server.");

            // The default value holds the handler's CLSID in registry string form; the key name
            // alone does not identify the server.
            registeredNameKey.SetValue(
              null, serverType.GUID.ToRegistryString());

            logAction.Invoke(
              $"Successfully registered shell icon overlay handler: '{keyName}'.");
          }
        }
      }
    }

    /// <summary>
    /// The ShellIconOverlayHandler unregistration function
    /// </summary>
    public static void ShellIconOverlayHandlerUnregisterFunction(Type serverType,
      RegistrationType registrationType, Action<string> logAction)
    {
      string keyName = RegistrationNameAttribute.
        GetRegistrationNameOrTypeName(serverType);

      using (var root = registrationType == RegistrationType.OS64Bit ?
               RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64) :
               RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
      {
        using (var registryKey = root.OpenSubKey(
                 ShellIconOverlayIdentifiersKey,
                 RegistryKeyPermissionCheck.ReadWriteSubTree,
                 RegistryRights.QueryValues
                 | RegistryRights.EnumerateSubKeys
                 | RegistryRights.Notify
                 | RegistryRights.Delete
                 | RegistryRights.ReadPermissions))
        {
          if (registryKey == null)
          {
            throw new InvalidOperationException(
              "Cannot open the ShellIconOverlayIdentifiers key.");
          }

          // Matches by trimming leading spaces, because registration stored the name with a
          // variable-length space prefix; the first match is deleted and any further matches stay.
          string actualKeyName = registryKey.GetSubKeyNames()
            .FirstOrDefault(skn => skn.TrimStart() == keyName);

          if (actualKeyName != null)
          {
            registryKey.DeleteSubKey(actualKeyName);

            logAction.Invoke(
              $"Successfully unregistered shell icon overlay handler: '{actualKeyName}'.");
          }
          else
          {
            logAction.Invoke(
              $"Shell icon overlay handler registration for '{keyName}' was not found," +
              $" nothing to unregister.");
          }
        }
      }
    }
  }
}
