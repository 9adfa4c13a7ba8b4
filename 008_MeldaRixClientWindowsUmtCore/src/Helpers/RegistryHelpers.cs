/*
 * Wraps reads and writes of keys and values under HKEY_LOCAL_MACHINE. Every method opens the
 * subkey it needs and closes it in a finally block, even when it returns early or throws. Failures
 * are rethrown as a plain Exception whose message names the method and key, with the original as
 * inner exception. A missing key is reported by returning false or null rather than by throwing.
 * SetRegValue only writes into an existing key, so for a new key CreateRegKey has to run before
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace MeldaRix.Client.Windows.Umt.Core.Helpers
{
    /// <summary>
    /// Registry access helpers
    /// </summary>
    public static class RegistryHelpers
    {
        /// <summary>
        /// Creates the key if needed and reports whether a handle came back; the handle is only
        /// used to be closed.
        /// </summary>
        public static bool CreateRegKey(string regKey)
        {
            RegistryKey rkey = null;
            // A null or empty path returns false before the registry is touched.
            if (string.IsNullOrEmpty(regKey))
            {
                return false;
            }

            try
            {
                // CreateSubKey opens the key for writing if it already exists, so true also means
                // the key was already present.
                rkey = Registry.LocalMachine.CreateSubKey(regKey);
                return rkey != null;

            }
            catch (ArgumentNullException ae)
            {
                // ArgumentNullException is caught ahead of ArgumentException because it derives
                // from it, and C# rejects a base-type catch placed before a derived one; the same
                // order holds in every method below.
                throw new Exception(String.Format("CreateRegKey failed {0}:  null reference.", regKey), ae);
            }
            catch (System.ArgumentException ae)
            {
                throw new Exception(String.Format("CreateRegKey failed {0}: Possibly due to invalid permissions value.", regKey), ae);
            }
            catch (System.Security.SecurityException se)
            {
                throw new Exception(String.Format("CreateRegKey failed {0}: The user does not have the permissions required to create/open the registry key.", regKey), se);
            }
            catch (System.ObjectDisposedException ode)
            {
                throw new Exception(String.Format("CreateRegKey failed {0}: The RegistryKey on which this method is being invoked is closed (closed keys cannot be accessed).", regKey), ode);
            }
            catch (System.UnauthorizedAccessException uae)
            {
                throw new Exception(String.Format("CreateRegKey failed {0}: The RegistryKey cannot be written to. It may not have been opened as a writable key, or the user does not have the necessary access rights.", regKey), uae);
            }
            catch (System.IO.IOException ioe)
            {
                throw new Exception(String.Format("CreateRegKey failed {0}: Nesting level exceeds 510 OR maybe a system error.", regKey), ioe);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("CreateRegKey failed {0}: Unknown Exception.", regKey), e);
            }
            finally
            {
                // This runs after the return value has been computed, so the key is closed whether
                // true is returned or an exception is rethrown.
                if (rkey != null)
                {
                    rkey.Close();
                }
            }
        }

        /// <summary>
        /// Returns the stored object as GetValue gives it, or null when either the key or the value
        /// is absent.
        /// </summary>
        public static object GetRegValue(string regKey, string keyName)
        {
            RegistryKey rkey = null;
            object regValue = null;

            try
            {
                // There is no guard for a null path here; a null regKey makes OpenSubKey throw
                // ArgumentNullException, which is rethrown wrapped.
                rkey = Registry.LocalMachine.OpenSubKey(regKey);
                if (rkey != null)
                {
                    // GetValue returns null for a value name that is not present, which the caller
                    // sees the same as a missing key.
                    regValue = rkey.GetValue(keyName);
                }
            }
            catch (ArgumentNullException ae)
            {
                throw new Exception(String.Format("GetRegValue failed {0}:  null reference.", regKey), ae);
            }
            catch (ArgumentException ae)
            {
                throw new Exception(String.Format("GetRegValue failed {0}: KeyName {1} : name is longer than the maximum length allowed (255 characters).", regKey, keyName), ae);
            }
            catch (System.Security.SecurityException se)
            {
                throw new Exception(String.Format("GetRegValue failed {0}: KeyName {1} : The user does not have the permissions required to read from the registry key.", regKey, keyName), se);
            }
            catch (System.ObjectDisposedException ode)
            {
                throw new Exception(String.Format("GetRegValue failed {0}: KeyName {1} : The RegistryKey that contains the specified value is closed (closed keys cannot be accessed).", regKey, keyName), ode);
            }
            catch (System.IO.IOException ioe)
            {
                throw new Exception(String.Format("GetRegValue failed {0}: KeyName {1} : The RegistryKey that contains the specified value has been marked for deletion.", regKey, keyName), ioe);
            }
            catch (System.UnauthorizedAccessException uae)
            {
                throw new Exception(String.Format("GetRegValue failed {0}: KeyName {1} : The user does not have the necessary registry rights.", regKey, keyName), uae);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("GetRegValue failed {0}: KeyName {1} : Unknown Exception.", regKey, keyName), e);
            }
            finally
            {
                if (rkey != null)
                {
                    rkey.Close();
                }
            }

            // Sub keys must exist first!
            return regValue;
        }

        /// <summary>
        /// Writes one value into an existing key and returns true once SetValue returns.
        /// </summary>
        public static bool SetRegValue(string regKey, string valueName, object value, RegistryValueKind regValueKind)
        {
            RegistryKey rkey = null;
            // A null or empty path returns false without touching the registry.
            if (string.IsNullOrEmpty(regKey))
            {
                return false;
            }
            try
            {
                // The key is opened writable but never created, so a missing key returns false.
                // The value is written with the given kind, and a value that does not fit that
                // kind surfaces as the wrapped ArgumentException.
                rkey = Registry.LocalMachine.OpenSubKey(regKey, true);
                if (rkey == null)
                {
                    return false;
                }

                rkey.SetValue(valueName, value, regValueKind);
                return true;
            }
            catch (ArgumentNullException ae)
            {
                throw new Exception(String.Format("SetRegValue failed {0}:  null reference.", regKey), ae);
            }
            catch (ArgumentException ae)
            {
                throw new Exception(String.Format("SetRegValue failed {0}: KeyName {1} : Value {2}: name is longer than the maximum length allowed (255 characters) OR The type of value did not match the registry data type specified by valueKind, therefore the data could not be converted properly.", regKey, valueName, value), ae);
            }
            catch (System.Security.SecurityException se)
            {
                throw new Exception(String.Format("SetRegValue failed {0}: KeyName {1} : Value {2}: The user does not have the permissions required to write to the registry key.", regKey, valueName, value), se);
            }
            catch (System.ObjectDisposedException ode)
            {
                throw new Exception(String.Format("SetRegValue failed {0}: KeyName {1} : Value {2}: The RegistryKey that contains the specified value is closed (closed keys cannot be accessed).", regKey, valueName, value), ode);
            }
            catch (System.UnauthorizedAccessException uae)
            {
                throw new Exception(String.Format("SetRegValue failed {0}: KeyName {1} : Value {2}: The RegistryKey is read-only, and cannot be written to.", regKey, valueName, value), uae);
            }
            catch (System.IO.IOException ioe)
            {
                throw new Exception(String.Format("SetRegValue failed {0}: KeyName {1} : Value {2}: The RegistryKey that contains the specified value has been marked for deletion OR The RegistryKey object represents a root-level node, and the operating system is Windows 2000, Windows XP, or Windows Server 2003.", regKey, valueName, value), ioe);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("SetRegValue failed {0}: KeyName {1} : Value {2}: Unknown Exception.", regKey, valueName, value), e);
            }
            finally
            {
                if (rkey != null)
                {
                    rkey.Close();
                }
            }
        }

        /// <summary>
        /// Deletes one value and returns false only when the key cannot be opened; a null path
        /// reaches OpenSubKey and is rethrown wrapped.
        /// </summary>
        public static bool DeleteRegValue(string regKey, string keyName)
        {
            RegistryKey rkey = null;
            bool retval = false;

            try
            {
                // The key must be opened writable for DeleteValue to be allowed.
                rkey = Registry.LocalMachine.OpenSubKey(regKey, true);
                if (rkey != null)
                {
                    // Passing false means a value that is already absent is not an error, so true
                    // means the key exists and the value is gone afterwards, whether or not it was
                    // there before.
                    rkey.DeleteValue(keyName, false);
                    retval = true;
                }
            }
            catch (ArgumentNullException ae)
            {
                throw new Exception(String.Format("DeleteRegValue failed {0}:  null reference.", regKey), ae);
            }
            catch (ArgumentException ae)
            {
                throw new Exception(String.Format("DeleteRegValue failed {0}: KeyName {1}: name is longer than the maximum length allowed (255 characters) OR is a null value.", regKey, keyName), ae);
            }
            catch (System.Security.SecurityException se)
            {
                throw new Exception(String.Format("DeleteRegValue failed {0}: KeyName {1}: The user does not have the permissions required to access the registry key in the specified mode.", regKey, keyName), se);
            }
            catch (System.ObjectDisposedException ode)
            {
                throw new Exception(String.Format("DeleteRegValue failed {0}: KeyName {1}: The RegistryKey that contains the specified value is closed (closed keys cannot be accessed).", regKey, keyName), ode);
            }
            catch (System.UnauthorizedAccessException uae)
            {
                throw new Exception(String.Format("DeleteRegValue failed {0}: KeyName {1}: The RegistryKey being manipulated is read-only.", regKey, keyName), uae);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("DeleteRegValue failed {0}: KeyName {1}: Unknown Exception.", regKey, keyName), e);
            }
            finally
            {
                if (rkey != null)
                {
                    rkey.Close();
                }
            }

            return retval;
        }

        /// <summary>
        /// Compares a stored value with an expected one. Only DWORD values, read back as int, and
        /// string values are compared, the strings without regard to case. Missing keys, missing
        /// values and any other stored type return false.
        /// </summary>
        public static bool CompareRegValue(string regKey, string regValue, object value)
        {
            RegistryKey rkey = null;
            try
            {
                rkey = Registry.LocalMachine.OpenSubKey(regKey);
                if (rkey == null)
                {
                    return false;
                }

                // The null default makes a missing value come back as null instead of throwing,
                // and that null is turned into false.
                var item = rkey.GetValue(regValue, null);
                if (item == null)
                {
                    return false;
                }

                var itemType = item.GetType();

                if (itemType == typeof(int))
                {
                    // The expected value must be a boxed int here: a stored 1 against 1 gives
                    // true, but against "1" the cast throws InvalidCastException, which is
                    // rethrown with the casting message.
                    return (int)item == (int)value;
                }

                if (itemType == typeof(string))
                {
                    // A null expected value casts to a null string and compares unequal, giving
                    // false.
                    return ((string)item).Equals((string)value, StringComparison.OrdinalIgnoreCase);
                }

                // QWORD, binary and multi-string values come back as long, byte array and string
                // array, and none of these is compared.
                return false;
            }
            catch (System.InvalidCastException ice)
            {
                // InvalidCastException is caught before the general handler so cast failures get
                // their own message.
                throw new Exception("CompareRegValue: Type casting error reading registry value.", ice);
            }
            catch (Exception e)
            {
                throw new Exception("CompareRegValue: Error checking reg key, could not read registry key.", e);
            }
            finally
            {
                if (rkey != null)
                {
                    rkey.Close();
                }
            }
        }

        /// <summary>
        /// Reports whether a subkey of HKEY_LOCAL_MACHINE exists by trying to open it read-only.
        /// </summary>
        public static bool RegKeyExists(string regKey)
        {
            RegistryKey rkey = null;
            bool retval = false;

            try
            {
                rkey = Registry.LocalMachine.OpenSubKey(regKey);
                retval = rkey != null;
            }
            catch (System.Security.SecurityException)
            {
                // A SecurityException counts as the key existing, so a key the caller may not read
                // still gives true rather than an error.
                retval = true;
            }
            catch (ArgumentNullException ae)
            {
                // A null path lands here through OpenSubKey's ArgumentNullException.
                throw new Exception("RegKeyExists: Null reference.", ae);
            }
            catch (ArgumentException ae)
            {
                throw new Exception(String.Format("RegKeyExists: RegKey {0}: Name is longer than the maximum length allowed (255 characters).", regKey), ae);
            }
            catch (System.ObjectDisposedException ode)
            {
                throw new Exception(String.Format("RegKeyExists: RegKey {0}: The RegistryKey is closed (closed keys cannot be accessed).", regKey), ode);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("RegKeyExists: RegKey {0}: Unknown Exception. Error opening reg key.", regKey), e);
            }
            finally
            {
                if (rkey != null)
                {
                    rkey.Close();
                }
            }

            return retval;
        }

        /// <summary>
        /// Reports whether a named value exists under a key, returning false without opening
        /// anything for a null or whitespace key path or value name.
        /// </summary>
        public static bool RegValueExists(string regKey, string regValue)
        {
            RegistryKey rkey = null;
            bool retval = false;

            if (string.IsNullOrWhiteSpace(regKey) || string.IsNullOrWhiteSpace(regValue))
            {
                retval = false;
            }
            else
            {
                try
                {
                    // A missing key gives false, the same as a missing value.
                    rkey = Registry.LocalMachine.OpenSubKey(regKey);
                    if (rkey == null)
                    {
                        retval = false;
                    }
                    else
                    {
                        // The name lookup uses the HashSet's default comparer, so it is ordinal
                        // and case-sensitive: a stored "Port" does not match "port".
                        var valueNames = new HashSet<string>(rkey.GetValueNames());
                        retval = valueNames != null && valueNames.Contains(regValue);
                    }
                }
                catch (System.Security.SecurityException)
                {
                    // As in RegKeyExists, a SecurityException is answered with true instead of an
                    // error.
                    retval = true;
                }
                catch (ArgumentNullException ae)
                {
                    throw new Exception("RegKeyExists: Null reference.", ae);
                }
                catch (ArgumentException ae)
                {
                    throw new Exception(
                        String.Format("RegKeyExists: RegKey {0}: Name is longer than the maximum length allowed (255 characters).", regKey),
                        ae);
                }
                catch (System.ObjectDisposedException ode)
                {
                    throw new Exception(
                        String.Format("RegKeyExists: RegKey {0}: The RegistryKey is closed (closed keys cannot be accessed).", regKey),
                        ode);
                }
                catch (Exception e)
                {
                    throw new Exception(
                        String.Format("RegKeyExists: RegKey {0}: Unknown Exception. Error opening reg key.", regKey),
                        e);
                }
                finally
                {
                    if (rkey != null)
                    {
                        rkey.Close();
                    }
                }
            }

            return retval;
        }
    }
}
