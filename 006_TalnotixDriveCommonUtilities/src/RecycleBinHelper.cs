/*
 * Turns off the Recycle Bin for a mounted drive by setting per-volume values under the current
 * user's Explorer BitBucket registry key. The drive's volume GUID is found in
 * SYSTEM\MountedDevices by matching the drive's entry against another entry with the same device
 * bytes, and that lookup is retried through FuncExtensions.TryMultipleTimes. The NukeOnDelete flag
 * is read first and written only when it is not already set.
 */
using System;
using System.Globalization;
using System.Linq;
using Talnotix.Common.Extensions;
using Microsoft.Win32;

namespace Talnotix.Drive.Common.Utilities
{
	public static class RecycleBinHelper
	{
		#region Private Member Variables

		private const string NukeOnDeleteKeyName = "NukeOnDelete";

		#endregion

		#region Private Methods

		/// <summary>
		/// Opens the volume's key and runs func on it. A missing key yields default(T) in read
		/// mode, which is false for bool, and is created in write mode. Any exception, including
		/// one thrown by func, is rewrapped with the key name.
		/// </summary>
		private static T WithBitBucketVolumeKeyDo<T>(string volumeId, bool writable,
		                                             Func<RegistryKey, T> func)
		{
			var keyName = @"Software\Microsoft\Windows\CurrentVersion\Explorer\BitBucket\Volume\" + volumeId;
			try
			{
				using (var key = Registry.CurrentUser.OpenSubKey(keyName, writable))
				{
					if (key != null)
					{
						return func(key);
					}
					if (!writable)
					{
						return default(T);
					}
					using (var createdKey = Registry.CurrentUser.CreateSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
					{
						return func(createdKey);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to open registry key: '" + keyName + "'.", ex);
			}
		}

		private static bool GetNukeOnDelete(string volumeId)
		{
			return WithBitBucketVolumeKeyDo(volumeId, false, key =>
			                                                 {
				                                                 var value = key.GetValue(NukeOnDeleteKeyName);
				                                                 // Only a nonzero DWORD counts as set; a missing
				                                                 // value or any other value type reads as false.
				                                                 if (value is int)
				                                                 {
						                                              return (int)value != 0;
					                                              }
				                                                 return false;
			                                                 });
		}

		private static void SetNukeOnDelete(string volumeId, bool value)
		{
			WithBitBucketVolumeKeyDo(volumeId, true, key =>
			                                         {
				                                         // Both values are written as DWORDs on every call,
				                                         // and MaxCapacity is always 1000 whatever flag value
				                                         // is passed.
				                                         key.SetValue("MaxCapacity", 1000, RegistryValueKind.DWord);
				                                         key.SetValue(NukeOnDeleteKeyName, value ? 1 : 0, RegistryValueKind.DWord);
				                                         return value;
			                                         });
		}

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// You may only call this if you are running as the interactive process (the one of the logged-on user).
		/// </summary>
		public static void DisableRecycleBinForMountingPoint(string mountingPoint /* Drive */)
		{
			string volumeId = TryGetVolumeId(mountingPoint);
			// Reading first means no writable key is opened or created when the flag is already
			// on.
			if (!GetNukeOnDelete(volumeId))
			{
				SetNukeOnDelete(volumeId, true);
			}
		}

	    /// <summary>
	    /// Tries 3 times using 1 second delay.
	    /// </summary>
	    private static string TryGetVolumeId(string mountingPoint)
	    {
	        var volumeId = FuncExtensions.TryMultipleTimes(() => GetVolumeId(mountingPoint), TimeSpan.FromSeconds(1), 3);
	        
            // GetVolumeId returns null when nothing matches, so this turns that case into an
            // exception and callers never receive an empty ID.
            if (String.IsNullOrWhiteSpace(volumeId))
            {
                throw new InvalidOperationException("Failed to get volume ID for mounting point: '" + mountingPoint + "'.");
            }

	        return volumeId;
	    }

        private static string GetVolumeId(string mountingPoint)
		{
			// Major version 6 or higher is required; older systems fail immediately instead of
			// being searched.
			if (Environment.OSVersion.Version.Major < 6) // if we are running pre Vista all this doesn't work.
			{
				throw new InvalidOperationException("Unable to detect volumeId. Not supported OS version.");
			}
			using (var regKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\MountedDevices", false))
			{
				if (regKey == null)
				{
					throw new InvalidOperationException(@"Unable to read registry key: 'SYSTEM\MountedDevices'.");
				}
				var valueNames = regKey.GetValueNames();
				// Matching is a case-insensitive suffix match, so "d:" finds a value name ending
				// in "D:". The first match wins.
				var volumeNameKey =
					valueNames.FirstOrDefault(
					                          v =>
					                          v.EndsWith(mountingPoint,
					                                     true,
					                                     CultureInfo.InvariantCulture));
				if (volumeNameKey != null)
				{
					var deviceBytes = regKey.GetValue(volumeNameKey) as byte[]; // name of a device
					if (deviceBytes != null)
					{
						// Looks for a value name starting with \??\ whose binary data equals the
						// drive's device bytes. Non-binary values compare as empty arrays and so
						// never match.
						var globalVolumeKey =
							valueNames.FirstOrDefault(
							                          v =>
							                          v.StartsWith(@"\??\",
							                                       StringComparison.Ordinal) &&
							                          (deviceBytes.SequenceEqual(regKey.GetValue(v) as byte[] ?? new byte[0])));
						if (globalVolumeKey != null)
						{
							// The ID runs from the first brace to the end of the name, so
							// "\??\Volume{x}" yields "{x}". A name with no brace falls through to
							// null.
							int indexOfOpenBrace = globalVolumeKey.IndexOf('{');
							if (indexOfOpenBrace >= 0)
							{
								return globalVolumeKey.Substring(indexOfOpenBrace);
							}
						}
					}
				}
                return null;
			}
		}
		#endregion
	}
}
