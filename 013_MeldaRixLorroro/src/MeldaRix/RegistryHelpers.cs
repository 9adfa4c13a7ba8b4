/*
 * Reads, writes, creates and probes keys and values under HKEY_LOCAL_MACHINE. Each method opens
 * its key, does one operation and closes the key in a finally block, so no handle outlives a call
 * and the methods need no particular call order. A missing key makes the readers, SetRegValue and
 * DeleteRegValue return false or null rather than throw. Most registry failures are rethrown as a
 * plain Exception whose message names the key, and the value where known, with the original kept
 * as the inner exception. RegKeyExists and RegValueExists instead answer true when opening raises
 * SecurityException.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace MeldaRix
{
    public static class RegistryHelpers
    {
        /// <summary>
        /// Opens the key, creating it and any missing parent keys when absent, and reports true
        /// when a handle comes back. A null or empty path returns false before the registry is
        /// touched.
        /// </summary>
        public static bool CreateRegKey(string regKey)
        {
            RegistryKey key = null;
            if (string.IsNullOrEmpty(regKey))
                return false;

            try
            {
                // CreateSubKey needs write access under HKLM, so a refused write arrives at one of
                // the permission handlers below instead of as a false return.
                key = Registry.LocalMachine.CreateSubKey(regKey);
                if (key != null)
                    return true;

                return false;
            }

            catch (ArgumentNullException ex)
            {
                // ArgumentNullException derives from ArgumentException, so its handler has to come
                // first; the same order recurs in the other methods that catch both.
                throw new Exception(string.Format("CreateRegKey failed {0}:  null reference.", regKey), ex);
            }

            catch (System.ArgumentException ex)
            {
                throw new Exception(string.Format("CreateRegKey failed {0}: Possibly due to invalid permissions value.", regKey), ex);
            }

            catch (System.Security.SecurityException ex)
            {
                throw new Exception(string.Format("CreateRegKey failed {0}: The user does not have the permissions required to create/open the registry key.", regKey), ex);
            }

            catch (System.ObjectDisposedException ex)
            {
                throw new Exception(string.Format("CreateRegKey failed {0}: The RegistryKey on which this method is being invoked is closed (closed keys cannot be accessed).", regKey), ex);
            }

            catch (System.UnauthorizedAccessException ex)
            {
                throw new Exception(string.Format("CreateRegKey failed {0}: The RegistryKey cannot be written to. It may not have been opened as a writable key, or the user does not have the necessary access rights.", regKey), ex);
            }

            catch (System.IO.IOException ex)
            {
                throw new Exception(string.Format("CreateRegKey failed {0}: Nesting level exceeds 510 OR maybe a system error.", regKey), ex);
            }

            catch (Exception ex)
            {
                // Any other exception is wrapped too, so callers only ever see Exception, with the
                // specific cause in InnerException.
                throw new Exception(string.Format("CreateRegKey failed {0}: Unknown Exception.", regKey), ex);
            }

            finally
            {
                // Runs after the return value is chosen, so the handle is released on the true,
                // false and throwing paths alike.
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Returns the raw value object, or null when either the key or the value is absent. The
        /// caller casts the object to the stored type, such as int for a DWORD or string for a
        /// string value. There is no empty-path check here, so a null regKey reaches OpenSubKey and
        /// comes back as the wrapped null-reference exception.
        /// </summary>
        public static object GetRegValue(string regKey, string keyName)
        {
            RegistryKey key = null;
            object regValue = null;
            try
            {
                // Opened without write access, since only GetValue is called.
                key = Registry.LocalMachine.OpenSubKey(regKey);
                if (key != null)
                    regValue = key.GetValue(keyName);

                return regValue;
            }
            catch (ArgumentNullException ex)
            {
                throw new Exception(string.Format("GetRegValue failed {0}:  null reference.", regKey), ex);
            }

            catch (System.ArgumentException ex)
            {
                throw new Exception(string.Format("GetRegValue failed {0}: KeyName {1} : name is longer than the maximum length allowed (255 characters).", regKey, keyName), ex);
            }

            catch (System.Security.SecurityException ex)
            {
                throw new Exception(string.Format("GetRegValue failed {0}: KeyName {1} : The user does not have the permissions required to read from the registry key.", regKey, keyName), ex);
            }

            catch (System.ObjectDisposedException ex)
            {
                throw new Exception(string.Format("GetRegValue failed {0}: KeyName {1} : The RegistryKey that contains the specified value is closed (closed keys cannot be accessed).", regKey, keyName), ex);
            }

            catch (System.IO.IOException ex)
            {
                throw new Exception(string.Format("GetRegValue failed {0}: KeyName {1} : The RegistryKey that contains the specified value has been marked for deletion.", regKey, keyName), ex);
            }

            catch (System.UnauthorizedAccessException ex)
            {
                throw new Exception(string.Format("GetRegValue failed {0}: KeyName {1} : The user does not have the necessary registry rights.", regKey, keyName), ex);
            }

            catch (Exception ex)
            {
                throw new Exception(string.Format("GetRegValue failed {0}: KeyName {1} : Unknown Exception.", regKey, keyName), ex);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Writes into an existing key only. OpenSubKey does not create the key, so a missing key
        /// returns false; call CreateRegKey first when the key may be absent.
        /// </summary>
        public static bool SetRegValue(string regKey, string valueName, object value, RegistryValueKind regValueKind)
        {
            RegistryKey key = null;
            if (string.IsNullOrEmpty(regKey))
                return false;
            try
            {
                // The true argument requests write access; without it SetValue would throw
                // UnauthorizedAccessException.
                key = Registry.LocalMachine.OpenSubKey(regKey, true);

                if (key == null)
                    return false;

                // The runtime type of value must fit regValueKind, for example an int for
                // RegistryValueKind.DWord. A mismatch raises ArgumentException, which is reported
                // below with the value in the message.
                key.SetValue(valueName, value, regValueKind);
                return true;
            }

            catch (ArgumentNullException ex)
            {
                throw new Exception(string.Format("SetRegValue failed {0}:  null reference.", regKey), ex);
            }

            catch (System.ArgumentException ex)
            {
                throw new Exception(string.Format("SetRegValue failed {0}: KeyName {1} : Value {2}: name is longer than the maximum length allowed (255 characters) OR The type of value did not match the registry data type specified by valueKind, therefore the data could not be converted properly.", regKey, valueName, value), ex);
            }

            catch (System.Security.SecurityException ex)
            {
                throw new Exception(string.Format("SetRegValue failed {0}: KeyName {1} : Value {2}: The user does not have the permissions required to write to the registry key.", regKey, valueName, value), ex);
            }

            catch (System.ObjectDisposedException ex)
            {
                throw new Exception(string.Format("SetRegValue failed {0}: KeyName {1} : Value {2}: The RegistryKey that contains the specified value is closed (closed keys cannot be accessed).", regKey, valueName, value), ex);
            }

            catch (System.UnauthorizedAccessException ex)
            {
                throw new Exception(string.Format("SetRegValue failed {0}: KeyName {1} : Value {2}: The RegistryKey is read-only, and cannot be written to.", regKey, valueName, value), ex);
            }

            catch (System.IO.IOException ex)
            {
                throw new Exception(string.Format("SetRegValue failed {0}: KeyName {1} : Value {2}: The RegistryKey that contains the specified value has been marked for deletion OR The RegistryKey object represents a root-level node, and the operating system is Windows 2000, Windows XP, or Windows Server 2003.", regKey, valueName, value), ex);
            }

            catch (Exception ex)
            {
                throw new Exception(string.Format("SetRegValue failed {0}: KeyName {1} : Value {2}: Unknown Exception.", regKey, valueName, value), ex);
            }

            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// True means the key was found and opened for writing, not that a value was removed. A
        /// value that is already absent still gives true, while a missing key gives false.
        /// </summary>
        public static bool DeleteRegValue(string regKey, string keyName)
        {
            RegistryKey key = null;
            bool result = false;
            try
            {
                key = Registry.LocalMachine.OpenSubKey(regKey, true);

                if (key != null)
                {
                    // Passing false stops DeleteValue from throwing when the named value does not
                    // exist.
                    key.DeleteValue(keyName, false);
                    result = true;
                }
                return result;
            }
            catch (ArgumentNullException ex)
            {
                throw new Exception(string.Format("DeleteRegValue failed {0}:  null reference.", regKey), ex);
            }
            catch (System.ArgumentException ex)
            {
                throw new Exception(string.Format("DeleteRegValue failed {0}: KeyName {1}: name is longer than the maximum length allowed (255 characters) OR is a null value.", regKey, keyName), ex);
            }

            catch (System.Security.SecurityException ex)
            {
                throw new Exception(string.Format("DeleteRegValue failed {0}: KeyName {1}: The user does not have the permissions required to access the registry key in the specified mode.", regKey, keyName), ex);
            }

            catch (System.ObjectDisposedException ex)
            {
                throw new Exception(string.Format("DeleteRegValue failed {0}: KeyName {1}: The RegistryKey that contains the specified value is closed (closed keys cannot be accessed).", regKey, keyName), ex);
            }

            catch (System.UnauthorizedAccessException ex)
            {
                throw new Exception(string.Format("DeleteRegValue failed {0}: KeyName {1}: The RegistryKey being manipulated is read-only.", regKey, keyName), ex);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("DeleteRegValue failed {0}: KeyName {1}: Unknown Exception.", regKey, keyName), ex);
            }

            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Compares a stored value with an expected one and handles only int and string data. A
        /// missing key, a missing value or any other stored type gives false. Strings compare
        /// ordinally and ignore case, so an expected "ON" matches a stored "on"; ints compare
        /// exactly, so a DWORD of 1 matches an expected 1.
        /// </summary>
        public static bool CompareRegValue(string regKey, string regValue, object value)
        {
            RegistryKey key = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey(regKey);
                if (key == null)
                    return false;

                // The null default makes an absent value come back as null, which the next check
                // turns into false.
                object regActual = key.GetValue(regValue, null);

                if (regActual == null)
                    return false;

                Type actualType = regActual.GetType();
                if (actualType == typeof(int))
                    return (int) regActual == (int) value;

                if (actualType == typeof(string))
                    return ((string) regActual).Equals((string) value, StringComparison.OrdinalIgnoreCase);

                return false;
            }
            catch (System.InvalidCastException ex)
            {
                throw new Exception("CompareRegValue: Type casting error reading registry value.", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("CompareRegValue: Error checking reg key, could not read registry key.", ex);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Reports whether the key can be opened. It also answers true when opening raises
        /// SecurityException, so a key the caller may not read still counts as present.
        /// </summary>
        public static bool RegKeyExists(string regKey)
        {
            RegistryKey key = null;
            bool keyExists;
            try
            {
                key = Registry.LocalMachine.OpenSubKey(regKey);
                // OpenSubKey hands back null for an absent key, which becomes false here.
                keyExists = key != null;
            }

            catch (System.Security.SecurityException)
            {
                keyExists = true;
            }

            catch (ArgumentNullException ex)
            {
                throw new Exception("RegKeyExists: Null reference.", ex);
            }

            catch (System.ArgumentException ex)
            {
                throw new Exception(string.Format("RegKeyExists: RegKey {0}: Name is longer than the maximum length allowed (255 characters).", regKey), ex);
            }

            catch (System.ObjectDisposedException ex)
            {
                throw new Exception(string.Format("RegKeyExists: RegKey {0}: The RegistryKey is closed (closed keys cannot be accessed).", regKey), ex);
            }

            catch (Exception ex)
            {
                throw new Exception(string.Format("RegKeyExists: RegKey {0}: Unknown Exception. Error opening reg key.", regKey), ex);
            }

            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
            // The result is returned only after the finally block, so the handle is closed before
            // the caller sees the answer.
            return keyExists;
        }

        /// <summary>
        /// Checks for a named value by listing the key's value names. A null or whitespace path or
        /// name gives false without touching the registry, and a missing key gives false. A
        /// SecurityException gives true, as in RegKeyExists.
        /// </summary>
        public static bool RegValueExists(string regKey, string regValue)
        {
            RegistryKey key = null;
            bool valueExists;

            if (string.IsNullOrWhiteSpace(regKey) || string.IsNullOrWhiteSpace(regValue))
            {
                valueExists = false;
            }
            else
            {
                try
                {
                    key = Registry.LocalMachine.OpenSubKey(regKey);
                    if (key == null)
                    {
                        valueExists = false;
                    }
                    else
                    {
                        // The set uses the default string comparer, so the name must match
                        // including case: "Mode" is not found when the value is stored as "mode".
                        var valueNames = new HashSet<string>(key.GetValueNames());
                        valueExists = (valueNames != null) && valueNames.Contains(regValue);
                    }
                }

                catch (System.Security.SecurityException)
                {
                    valueExists = true;
                }

                catch (ArgumentNullException ex)
                {
                    throw new Exception("RegKeyExists: Null reference.", ex);
                }

                catch (System.ArgumentException ex)
                {
                    throw new Exception(string.Format("RegKeyExists: RegKey {0}: Name is longer than the maximum length allowed (255 characters).", regKey), ex);
                }

                catch (System.ObjectDisposedException ex)
                {
                    throw new Exception(string.Format("RegKeyExists: RegKey {0}: The RegistryKey is closed (closed keys cannot be accessed).", regKey), ex);
                }

                catch (Exception ex)
                {
                    throw new Exception(string.Format("RegKeyExists: RegKey {0}: Unknown Exception. Error opening reg key.", regKey), ex);
                }

                finally
                {
                    if (key != null)
                    {
                        key.Close();
                    }
                }
            }

            return valueExists;
        }
    }
}
