/*
 * Wraps the Win32 registry functions from advapi32 in one object that holds a single open key
 * handle. A caller first calls Open with a root from Key and a subkey path. It then reads with
 * GetValue and its typed wrappers, lists names with GetValueNames, writes with SetValue or
 * UpdateValue, or deletes values and subkeys, and finishes with Close; the finalizer also calls
 * Close. Most instance methods check that the handle field is non-zero before doing anything and
 * otherwise return false, None, an empty list or the default. Failures are logged through OsLog
 * and turned into return values instead of exceptions. When OsCfg reports 32-bit Windows XP, reads
 * and key deletion switch to the older API calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.OS
{
    #region public class OsReg
    //+------------------------------------------------------------------------
    /// <summary>
    ///    Registry Operations
    /// </summary>                                                      
    //+-------------------------------------------------------------------------
    [ComVisible(true)]
    public class OsReg
    {
        #region public enum Key
        /// <summary>
        /// Each member holds the low bits of a predefined root handle. KeyToUintptr ORs it with
        /// 0x80000000, so LocalMachine (2) becomes 0x80000002. Its ToString name also starts the
        /// path kept in m_strKey for log messages.
        /// </summary>
        public enum Key
        {
            ClassesRoot = 0,     //= index(HKEY-CLASSES-ROOT)  0x80000000,
            CurrentConfig = 5,   //= index(HKEY-CURRENT-CONFIG) 0x80000005,
            CurrentUser = 1,     //= index(HKEY-CURRENT-USER) 0x80000001,
            LocalMachine = 2,    //= index(HKEY-LOCAL-MACHINE) 0x80000002,
            Users = 3,           //= index(HKEY-USERS) 0x80000003,
        }
        #endregion

        #region public enum ValueKind
        //+------------------------------------------------------------------------
        //    Purpose:  Define all supported value types for registry
        //-------------------------------------------------------------------------
        public enum ValueKind
        {
            /// <summary>
            /// The numbers are the registry type codes themselves. GetValue and GetValueKind switch
            /// on 1, 4 and 11, and SetValue and UpdateValue cast a member straight to the dwType
            /// argument of RegSetValueEx.
            /// </summary>
            None = 0, //REG_NONE, //0:  No value type
            DWord = 4, //REG_DWORD, //4:  32-bit number
            QWord = 11,   //5: // 64-bit number
            String = 1,   //1: // Unicode nul terminated string
            } // end of ValueKind
        #endregion

        #region private constants
        /// <summary>
        /// Access masks passed as samDesired to RegOpenKeyEx. The read-write mask is the bitwise OR
        /// of the other two: 0x20019 | 0x20006 = 0x2001F.
        /// </summary>
        const uint ms_uiRead = 0x20019;
        const uint ms_uiWrite = 0x20006;
        const uint ms_uiReadWrite = 0x2001F;

        /// <summary>
        /// KEY_WOW64_32KEY, added to the access mask in Open and DeleteKeyInternal when the 32-bit
        /// registry view is requested.
        /// </summary>
        const uint ms_uiWow6432 = 0x0200;

        #endregion

        #region private variables
        //  the registry key
        //
        private System.UIntPtr m_uintptrKey = System.UIntPtr.Zero;

        //  the name of the key we opened
        //
        private string m_strKey = "";

        //  flag to indicate that we want to access the 32 bit portion of the registry (on a 64 bit machine)
        //
        private bool m_bl32bit;
        #endregion

        #region imports (advapi32.dll)
        /// <summary>
        /// Only this import and RegGetValue set a character set. The other imports that take
        /// strings have no CharSet, so their strings are marshaled as ANSI by default.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int RegOpenKeyEx(System.UIntPtr hKey, string subKey, int ulOptions, uint samDesired, out System.UIntPtr hkResult);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegCloseKey(System.UIntPtr hKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegEnumValue(System.UIntPtr hKey, uint dwIndex, System.Text.StringBuilder lpValueName, ref uint lpcValueName, IntPtr lpReserved, IntPtr lpType, IntPtr lpData, IntPtr lpcbData);

        /// <summary>
        /// Bound by explicit entry point to the wide version. GetValue uses it everywhere except
        /// 32-bit XP and then decodes strings as UTF-16.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegGetValueW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegGetValue(System.UIntPtr hkey, string lpSubKey, string lpValue, uint dwFlags, out uint pdwType, IntPtr pvData, ref uint pcbData);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegQueryValueEx(System.UIntPtr hkey, string lpValueName, int lpReserved, out uint lpType, System.IntPtr lpData, ref uint lpcbData);

        /// <summary>
        /// The value name is marshaled as ANSI, and SetValue and UpdateValue likewise pass string
        /// data as ANSI bytes.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegSetValueEx(System.UIntPtr hKey, [MarshalAs(UnmanagedType.LPStr)] string lpValueName, int Reserved, int dwType, System.IntPtr lpData, int cbData);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int RegDeleteKey(System.UIntPtr hKey, string lpSubKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegDeleteKeyEx(System.UIntPtr hKey, string lpSubKey, uint samDesired, uint Reserved);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegDeleteValue(System.UIntPtr hKey, string lpValueName);
        
        #endregion

        #region public OsReg.Open
        /// <summary>
        /// Opens a_strSubKey under the root a_key and keeps the handle in m_uintptrKey for all
        /// later instance calls. Returns false without calling the OS when this object already has
        /// a key open or the subkey is null, so Close must come before opening a different key. On
        /// any failure the handle stays zero.
        /// </summary>
        public bool Open(Key a_key, string a_strSubKey, bool a_blWrite=false, bool a_bl32bit=false)
        {
            if (m_uintptrKey != System.UIntPtr.Zero)
            {
                OsLog.WriteMessage("The key is already opened", LogOutput.None);
                return false;
            }
            if (a_strSubKey == null)
            {
                OsLog.WriteMessage("no subkey provided", LogOutput.None);
                return false;
            }

            // Set before the open attempt, so after a failed Open it still names the key that was
            // tried. It is used only in log text.
            m_strKey = a_key.ToString() + "\\" + a_strSubKey;
            m_bl32bit = a_bl32bit;
            string strDebugMessage = "opening key: " + m_strKey;
            try
            {
                OsLog.WriteDebugMessage(strDebugMessage, LogOutput.None);

                // define a mask for sam flags
                uint uiFlags = m_bl32bit ? ms_uiWow6432 : 0;

                // Example: a_blWrite and a_bl32bit both true give 0x0200 | 0x2001F = 0x2021F. The
                // defaults give just 0x20019.
                uiFlags |= a_blWrite ? ms_uiReadWrite : ms_uiRead;
                System.UIntPtr tmpKey;
                // The handle goes into a local first, so the member is only set once the call
                // returned 0.
                int iReturn = RegOpenKeyEx(KeyToUintptr(a_key), a_strSubKey, 0, uiFlags, out tmpKey);
                if (iReturn != 0)
                {
                    OsLog.WriteMessage("Failed '" + strDebugMessage + "': " + iReturn, LogOutput.None);
                    return false;
                }

                // key is open: set member

                m_uintptrKey = tmpKey;

                return true;
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("Expection '" + strDebugMessage + "': " + e.Message, LogOutput.None);
                return false;
            }
        }
        #endregion

        #region public OsReg.Close
        /// <summary>
        /// Releases the open handle. A second call, or a call on an object that was never opened,
        /// returns at once.
        /// </summary>
        public void Close()
        {
            if (m_uintptrKey == System.UIntPtr.Zero)
            {
                // already closed
                return;
            }

            string strDebugMessage = "closing key: " + m_strKey;
            try
            {
                OsLog.WriteDebugMessage(strDebugMessage, LogOutput.None);

                int iReturn = RegCloseKey(m_uintptrKey);
                if (iReturn != 0)
                {
                    OsLog.WriteMessage("Failed '" + strDebugMessage + "': " + iReturn, LogOutput.None);
                }
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("Expection '" + strDebugMessage + "': " + e.Message, LogOutput.None);
            }

            // Reset even when RegCloseKey failed or threw, so the object can be opened again
            // afterwards.
            m_uintptrKey = System.UIntPtr.Zero;
        }
        #endregion

        #region public static OsReg.DeleteKeyIfEmpty
        /// <summary>
        /// Deletes a key only when it holds no values. A temporary instance opens the key
        /// read-only, lists its value names and closes it, and deletion goes ahead only when the
        /// list is empty. Returns true when the key cannot be opened or still has values, so "left
        /// in place" counts as success. Subkeys are not counted; a key with subkeys but no values
        /// reaches the delete call, and that call's failure is returned as false.
        /// </summary>
        public static bool DeleteKeyIfEmpty(Key a_key, string a_strSubKey, bool a_bl32bit = false)
        {
            OsReg osReg = new OsReg();
            if (osReg.Open(a_key, a_strSubKey, false, a_bl32bit) == false)
            {
                return true; // key is not opened -> nothing to do
            }

            List<string> listStrValueNames = osReg.GetValueNames();
            osReg.Close();

            if (listStrValueNames.Count > 0)
            {
                return true; // key has values
            }

            // Deletes from the predefined root handle, not from the handle just closed, and passes
            // the same 32-bit choice used for the open.
            return DeleteKeyInternal(KeyToUintptr(a_key), a_strSubKey, a_bl32bit);
        }
        #endregion

        #region public OsReg.DeleteKey
        /// <summary>
        /// Deletes a_strSubKey relative to the open key, using the 32-bit view chosen in Open. The
        /// open key itself is not deleted.
        /// </summary>
        public bool DeleteKey(string a_strSubKey)
        {
            if (m_uintptrKey == System.UIntPtr.Zero)
            {
                OsLog.WriteDebugMessage("key not opened", LogOutput.None);
                return false;
            }
            if (a_strSubKey == null)
            {
                OsLog.WriteDebugMessage("sub key not given", LogOutput.None);
                return false;
            }

            return DeleteKeyInternal(m_uintptrKey, a_strSubKey, m_bl32bit);
        }
        #endregion

        #region public OsReg.DeleteValue
        /// <summary>
        /// Removes one named value from the open key. Code 2 (value not found) counts as success,
        /// so deleting the same value twice returns true both times.
        /// </summary>
        public bool DeleteValue(string a_strValue)
        {
            if (m_uintptrKey == System.UIntPtr.Zero)
            {
                OsLog.WriteDebugMessage("key not opened: " + a_strValue, LogOutput.None);
                return false;
            }

            string strDebugMessage = "deleting value: " + m_strKey + " [" + a_strValue + "]";
            try
            {
                OsLog.WriteDebugMessage(strDebugMessage, LogOutput.None);

                int iReturn = RegDeleteValue(m_uintptrKey, a_strValue);
                switch (iReturn)
                {
                    case 0:         // ERROR_SUCCESS 
                    case 2:         // ERROR_FILE_NOT_FOUND 
                        break;

                    default:
                        OsLog.WriteMessage("Failed '" + strDebugMessage + "': " + iReturn, LogOutput.None);
                        return false;
                }
                return true;
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("Expection '" + strDebugMessage + "': " + e.Message, LogOutput.None);
                return false;
            }
        }
        #endregion

        #region public OsReg.GetValueInt
        /// <summary>
        /// Reads a value as a 32-bit integer whatever its stored type. A DWORD is returned as is, a
        /// QWORD is cut to 32 bits, and a string is parsed with the invariant culture, so "1,000"
        /// yields 1000. A missing value gives a_iDefault, because GetValue hands the boxed default
        /// back and it takes the first branch. An unparsable string or any other type is logged and
        /// also returns the default. a_LogError only picks whether GetValue logs a failed read as a
        /// message or as debug output.
        /// </summary>
        public int GetValueInt(string a_strValue, int a_iDefault = 0, bool a_LogError = true)
        {
            object object1 = GetValue(a_strValue, a_iDefault, a_LogError);

            // decode according to expected or more likely type
            if (object1 is Int32 || object1 is Int64)
            {
                // The cast keeps the low 32 bits in the default unchecked context. For example, a
                // QWORD of 4294967297 (2^32 + 1) returns 1.
                return (Int32)Convert.ToInt64(object1);
            }
            else if (object1 is string)
            {
                Int32 iResult;
                if (Int32.TryParse((string)object1, NumberStyles.Number, CultureInfo.InvariantCulture, out iResult) == true)
                {   // convert string to integer worked
                    return iResult;
                }

                OsLog.WriteMessage("not a number: " + object1.ToString() + " for: " + m_strKey + " [" + a_strValue + "]",  LogOutput.None);
                return a_iDefault;
            }
            else
            {   // not an integer type -> log error and exit
                OsLog.WriteMessage("not a supported type: " + object1.GetType().ToString() + " for: " + m_strKey + " [" + a_strValue + "]",  LogOutput.None);
                return a_iDefault;
            }
        }
        #endregion

        #region public OsReg.GetValueLong
        /// <summary>
        /// Decodes the same way as GetValueInt but into 64 bits. A DWORD widens without loss and a
        /// QWORD is returned whole; parse failures and other types return a_lDefault.
        /// </summary>
        public long GetValueLong(string a_strValue, long a_lDefault = 0)
        {
            // No log flag is passed, so a failed read is always logged at message level.
            object object1 = GetValue(a_strValue, a_lDefault);                   

            // decode according to expected or more likely type
            if (object1 is Int32 || object1 is Int64)
            {
                return Convert.ToInt64(object1);
            }
            else if (object1 is string)
            {
                Int64 lResult;
                if (Int64.TryParse((string)object1, NumberStyles.Number, CultureInfo.InvariantCulture, out lResult) == true)
                {   // convert string to integer worked
                    return lResult;
                }

                OsLog.WriteMessage("not a number: " + object1.ToString() + " for: " + m_strKey + " [" + a_strValue + "]", LogOutput.None);
                return a_lDefault;
            }
            else
            {   // not an integer type -> log error and exit
                OsLog.WriteMessage("not a supported type: " + object1.GetType().ToString() + " for: " + m_strKey + " [" + a_strValue + "]",  LogOutput.None);
                    return a_lDefault;
            }
        }
        #endregion

        #region public OsReg.GetValueString
        /// <summary>
        /// Returns the value as text. Strings come back unchanged and DWORD or QWORD values in
        /// decimal form, so DWORD 42 gives "42". A missing value returns a_strDefault.
        /// </summary>
        public string GetValueString(string a_strValue, string  a_strDefault=null)
        {
            object object1 = GetValue(a_strValue, a_strDefault);                   

            // With a null default, GetValue returns null on any failure. Without this test the
            // code would reach the last branch and call GetType on null.
            if (object1 == null)
            {
                return a_strDefault;
            }

            // decode according to expected or more likely type
            if (object1 is Int32 || object1 is Int64)
            {   
                return object1.ToString();
            }
            else if (object1 is string)
            {
                return (string)object1;
            }
            else
            {   // not an integer type -> log error and exit
                OsLog.WriteMessage("not a supported type: " + object1.GetType().ToString() + " for: " + m_strKey + " [" + a_strValue + "]",  LogOutput.None);
                    return a_strDefault;
            }
        }
        #endregion

        #region public OsReg.GetValue
        /// <summary>
        /// Reads one named value of the open key into a 1024-byte unmanaged buffer and returns it
        /// boxed as string, Int32 or Int64 according to its registry type. Any failure, including
        /// an unsupported type or an exception, returns a_objectDefault unchanged.
        /// </summary>
        public object GetValue(string a_strValue, object a_objectDefault=null, bool a_bLogError = true)
        {
            // A value larger than this does not fit: the OS call then returns a non-zero code, and
            // the default is returned.
            const int iBufferSize = 1024;

            IntPtr pBuffer = IntPtr.Zero;
            string strDebugMessage = "get value: " + m_strKey + " [" + a_strValue + "]";
            object objectResult = a_objectDefault;

            try
            {
                pBuffer = Marshal.AllocHGlobal(iBufferSize);

                // define a mask for the value flags
                uint uiFlags = 0x0000FFFF;
                // 0x0000FFFF lets RegGetValue accept any value type, and 0x00020000 asks it to use
                // the 32-bit view when the key was opened that way. RegQueryValueEx takes no such
                // flags, so on that path the view comes only from the handle.
                uiFlags |= m_bl32bit ? (uint)0x00020000 : 0;

                uint cbData = (uint)iBufferSize;
                uint uiValueType;
                int iReturn;
                bool blUnicode = false;

                // On 32-bit XP the ANSI RegQueryValueEx is used and strings come back as ANSI
                // bytes. Everywhere else RegGetValueW is called with an empty subkey so that it
                // reads from the open key itself; it returns UTF-16 text, which blUnicode records
                // for decoding below.
                if (OsCfg.IsWindowsXp() == true && OsCfg.IsOs64bit() == false)
                {
                    iReturn = RegQueryValueEx(m_uintptrKey, a_strValue, 0, out uiValueType, pBuffer, ref cbData);
                }
                else
                {
                    iReturn = RegGetValue(m_uintptrKey, "", a_strValue, uiFlags, out uiValueType, pBuffer, ref cbData);
                    blUnicode = true;
                }

                // Any non-zero code, such as a missing value, returns the default. a_bLogError
                // decides whether this is logged as a message or only as debug output.
                if (iReturn != 0)
                {
                    if (a_bLogError == true)
                    {
                        OsLog.WriteMessage("Failed '" + strDebugMessage + "': " + iReturn, LogOutput.None);
                    }
                    else
                    {
                        OsLog.WriteDebugMessage("Failed '" + strDebugMessage + "': " + iReturn, LogOutput.None);
                    }
                    Marshal.FreeHGlobal(pBuffer);
                    return a_objectDefault;
                }

                // The cases match ValueKind: 1 is a string, 4 a DWORD and 11 a QWORD. Any other
                // stored type, for example binary, is logged and gives the default.
                switch (uiValueType)
                {
                    case 1:
                        // blUnicode picks the decoder that matches the API called above.
                        objectResult = blUnicode ? Marshal.PtrToStringUni(pBuffer) : Marshal.PtrToStringAnsi(pBuffer);
                        break;

                    case 4:
                        objectResult = Marshal.ReadInt32(pBuffer);
                        break;

                    case 11:
                        objectResult = Marshal.ReadInt64(pBuffer);
                        break;

                    default:
                        OsLog.WriteMessage("not a supported type " + uiValueType + " for '" + strDebugMessage, LogOutput.None);
                        objectResult = a_objectDefault;
                        break;
                }
            }
            catch (Exception e)
            {
                if (a_bLogError == true)
                {
                    OsLog.WriteMessage("Expection '" + strDebugMessage + "': " + e.Message, LogOutput.None);
                }
                else
                {
                    OsLog.WriteDebugMessage("Expection '" + strDebugMessage + "': " + e.Message, LogOutput.None);
                }
                objectResult = a_objectDefault;
            }

            // Frees the buffer on both the success path and the exception path.
            if (pBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pBuffer);
            }

            return objectResult;
        }
        #endregion

        #region public OsReg.GetValueKind
        /// <summary>
        /// Returns the stored type of a value as a ValueKind. A missing value, any type other than
        /// 1, 4 or 11, or a closed key gives None, and UpdateValue treats None as "cannot update".
        /// </summary>
        public ValueKind GetValueKind(string a_strValue)
        {
            if (m_uintptrKey == System.UIntPtr.Zero)
            {
                OsLog.WriteDebugMessage("key not opened: " + a_strValue, LogOutput.None);
                return ValueKind.None;
            }

            string strDebugMessage = "get type: " + m_strKey + " [" + a_strValue + "]";
            try
            {
                OsLog.WriteDebugMessage(strDebugMessage, LogOutput.None);

                uint bufferSize = 0;
                uint uiValueType;
                // A null data pointer with a size of 0 asks only for the type, so no value data is
                // copied.
                int iReturn = RegQueryValueEx(m_uintptrKey, a_strValue, 0, out uiValueType, IntPtr.Zero, ref bufferSize);
                if (iReturn != 0)
                {
                    OsLog.WriteMessage("Failed '" + strDebugMessage + "': " + iReturn, LogOutput.None);
                    return ValueKind.None;
                }

                switch (uiValueType)
                {
                    case 1:
                        OsLog.WriteDebugMessage("type is: string", LogOutput.None);
                        return ValueKind.String;

                    case 4:
                        OsLog.WriteDebugMessage("type is: Dword", LogOutput.None);
                        return ValueKind.DWord;

                    case 11:
                        OsLog.WriteDebugMessage("type is: QWord", LogOutput.None);
                        return ValueKind.QWord;

                    default:
                        OsLog.WriteMessage("unsupported type '" +  strDebugMessage + "': " + uiValueType, LogOutput.None);
                        return ValueKind.None;
                }
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("Expection '" + strDebugMessage + "': " + e.Message, LogOutput.None);
                return ValueKind.None;
            }
        }
        #endregion

        #region public OsReg.GetValueNames
        /// <summary>
        /// Lists the names of all values in the open key by calling RegEnumValue with index 0, 1, 2
        /// and so on until it reports no more items. A closed key or an enumeration error returns
        /// the names gathered so far, possibly none, but never null.
        /// </summary>
        public List<string> GetValueNames()
        {
            List<string> listStrValueNames = new List<string>();

            // One buffer is reused for every name; names up to 1024 characters fit.
            System.Text.StringBuilder nameOfValue = new System.Text.StringBuilder(1024);

            if (m_uintptrKey == System.UIntPtr.Zero)
            {
                OsLog.WriteDebugMessage("key not opened", LogOutput.None);
                return listStrValueNames;
            }

            string strDebugMessage = "enum key: " + m_strKey;
            try
            {
                uint indexValue = 0;
                uint nameSize;
                while (true)
                {
                    // Reset on every pass because the call overwrites nameSize with the length of
                    // the name it wrote. Without the reset, a later, longer name would see a
                    // buffer that is too small.
                    nameSize = 1024;
                    int iReturn = RegEnumValue(m_uintptrKey, indexValue, nameOfValue, ref nameSize, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                    // 259 is the end-of-list code, the normal way out of the loop.
                    if (iReturn == 259)
                    {   // value index out of range -> end
                        return listStrValueNames;
                    }
                    else if (iReturn != 0)
                    {
                        OsLog.WriteMessage("Failed '" + strDebugMessage + "': " + iReturn, LogOutput.None);
                        return listStrValueNames;
                    }
                    else
                    {
                        listStrValueNames.Add(nameOfValue.ToString()); 
                    }
                    indexValue++;
                }
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("Expection '" + strDebugMessage + "': " + e.Message, LogOutput.None);
            }

            return listStrValueNames;
        }
        #endregion

        #region public OsReg.SetValue
        /// <summary>
        /// Writes a_object under a_strValue in the open key with the type given by a_valuekind,
        /// creating or overwriting the value. The object must already be the matching CLR type:
        /// string for String, int for DWord and long for QWord. Any other type throws at the
        /// unboxing cast; the exception is caught and logged, and the method returns false.
        /// </summary>
        public bool SetValue(string a_strValue, object a_object, OsReg.ValueKind a_valuekind)
        {
            if (m_uintptrKey == System.UIntPtr.Zero)
            {
                OsLog.WriteDebugMessage("key not opened: " + a_strValue, LogOutput.None);
                return false;
            }
            if (a_object == null)
            {
                OsLog.WriteDebugMessage("no object given", LogOutput.None);
                return false;
            }

            string strDebugMessage = "set value: " + m_strKey + " [" + a_strValue + "]";
            try
            {
                Int32 bufferSize = 0;
                IntPtr pData = IntPtr.Zero;

                // create data according to 
                switch (a_valuekind)
                {
                    case OsReg.ValueKind.String:
                    {
                        // The byte count includes the terminating nul of the ANSI copy, so "abc"
                        // gives 4.
                        bufferSize = ((string)a_object).Length + 1;
                        pData = Marshal.StringToHGlobalAnsi((string)a_object);
                        break;
                    }
                    case OsReg.ValueKind.DWord:
                    {
                        bufferSize = Marshal.SizeOf(typeof(Int32));
                        pData = Marshal.AllocHGlobal(bufferSize);
                        Marshal.WriteInt32(pData, (Int32)a_object);
                        break;
                    }
                    case OsReg.ValueKind.QWord:
                    {
                        bufferSize = Marshal.SizeOf(typeof(Int64));
                        pData = Marshal.AllocHGlobal(bufferSize);
                        Marshal.WriteInt64(pData, (Int64)a_object);
                        break;
                    }
                }

                // With ValueKind.None no case matches, so pData stays zero and a value of type 0
                // with no data is written.
                int iReturn = RegSetValueEx(m_uintptrKey, a_strValue, 0, (Int32)a_valuekind, pData, bufferSize);
                // Releases the unmanaged copy right after the call, whatever the result.
                // FreeHGlobal ignores the zero pointer left by the None case.
                Marshal.FreeHGlobal(pData);
                if (iReturn != 0)
                {
                    OsLog.WriteMessage("Failed '" + strDebugMessage + "': " + iReturn, LogOutput.None);
                    return false;
                }
                return true;
            }
            catch (Exception exception)
            {
                OsLog.WriteMessage("Expection '" + strDebugMessage + "': " + exception.Message, LogOutput.None);
                return false;
            }
        }
        #endregion

        #region public OsReg.UpdateValue
        /// <summary>
        /// Overwrites an existing value while keeping its stored type. It reads the current type
        /// with GetValueKind, converts a_object to that type, then writes it the same way SetValue
        /// does. A missing value or an unsupported stored type returns false, so this method never
        /// creates a value.
        /// </summary>
        public bool UpdateValue(string a_strValue, object a_object)
        {
            if (m_uintptrKey == System.UIntPtr.Zero)
            {
                OsLog.WriteDebugMessage("key not opened: " + a_strValue, LogOutput.None);
                return false;
            }
            if (a_object == null)
            {
                OsLog.WriteDebugMessage("no object given", LogOutput.None);
                return false;
            }

            ValueKind valueKind = GetValueKind(a_strValue);
            if (valueKind == ValueKind.None)
            {
                return false;
            }

            // convert object to type supported by the value
            object objectConv = null;
            // String targets take numbers through ToString. DWORD targets take Int32, Int64 cut to
            // 32 bits, or a string parsed with the invariant culture, and QWORD targets take the
            // same into 64 bits. Any other combination leaves objectConv null.
            switch (valueKind)
            {
                case OsReg.ValueKind.String:
                {
                    if (a_object is Int32 || a_object is Int64)
                    {
                        objectConv = a_object.ToString();
                    }
                    else if (a_object is string)
                    {
                        objectConv = a_object;
                    }
                    break;
                }
                case OsReg.ValueKind.DWord:
                {
                    if (a_object is Int32 || a_object is Int64)
                    {
                        // Truncates the same way as GetValueInt: a long of 4294967297 is stored as
                        // DWORD 1.
                        objectConv = (Int32)Convert.ToInt64(a_object);
                    }
                    else if (a_object is string)
                    {
                        Int32 iResult;
                        // NumberStyles.Number allows surrounding spaces, a sign and thousands
                        // separators, so " 1,000 " becomes 1000. "abc" fails and leaves objectConv
                        // null.
                        if (Int32.TryParse((string)a_object, NumberStyles.Number, CultureInfo.InvariantCulture, out iResult) == true)
                        {
                            objectConv = iResult;
                        }
                    }
                    break;
                }
                case OsReg.ValueKind.QWord:
                {
                    if (a_object is Int32 || a_object is Int64)
                    {
                        objectConv = Convert.ToInt64(a_object);
                    }
                    else if (a_object is string)
                    {
                        Int64 lResult;
                        if (Int64.TryParse((string)a_object, NumberStyles.Number, CultureInfo.InvariantCulture, out lResult) == true)
                        {
                            objectConv = lResult;
                        }
                    }
                    break;
                }
                default:
                {
                    OsLog.WriteMessage("unsupported type: " + valueKind.ToString(), LogOutput.None);
                    return false;
                }
            }

            // Reached after a failed parse or for a type such as double or bool. The stored value
            // is left untouched.
            if (objectConv == null)
            {
                OsLog.WriteMessage("cannot change type: " + a_object.GetType().ToString() + " to " + valueKind.ToString() + ", for: " + m_strKey + " [" + a_strValue + "]", LogOutput.None);
                return false;
            }

            string strDebugMessage = "update value: " + m_strKey + " [" + a_strValue + "]";
            try
            {
                Int32 bufferSize = 0;
                IntPtr pData = IntPtr.Zero;

                // create data according to 
                switch (valueKind)
                {
                    case OsReg.ValueKind.String:
                    {
                        bufferSize = ((string)objectConv).Length + 1;
                        pData = Marshal.StringToHGlobalAnsi((string)objectConv);
                        break;
                    }
                    case OsReg.ValueKind.DWord:
                    {
                        bufferSize = Marshal.SizeOf(typeof(Int32));
                        pData = Marshal.AllocHGlobal(bufferSize);
                        Marshal.WriteInt32(pData, (Int32)objectConv);
                        break;
                    }
                    case OsReg.ValueKind.QWord:
                    {
                        bufferSize = Marshal.SizeOf(typeof(Int64));
                        pData = Marshal.AllocHGlobal(bufferSize);
                        Marshal.WriteInt64(pData, (Int64)objectConv);
                        break;
                    }
                }

                // The type written is the one just read, so the stored kind does not change.
                int iReturn = RegSetValueEx(m_uintptrKey, a_strValue, 0, (Int32)valueKind, pData, bufferSize);
                Marshal.FreeHGlobal(pData);
                if (iReturn != 0)
                {
                    OsLog.WriteMessage("Failed '" + strDebugMessage + "': " + iReturn, LogOutput.None);
                    return false;
                }
                return true;
            }
            catch (Exception exception)
            {
                OsLog.WriteMessage("Expection '" + strDebugMessage + "': " + exception.Message, LogOutput.None);
                return false;
            }
        }
        #endregion

        #region public Destructor
        /// <summary>
        /// Finalizer that releases the handle when the owner never called Close. The garbage
        /// collector decides when it runs, so only an explicit Close frees the handle at a known
        /// point.
        /// </summary>
        ~OsReg()
        {
            Close();
        }
        #endregion

        #region private static method DeleteKeyInternal
        /// <summary>
        /// Deletes a_strSubKey under a_uintptrKey, which is a predefined root when called from
        /// DeleteKeyIfEmpty and the open key when called from DeleteKey. Returns true only when the
        /// OS call returns 0.
        /// </summary>
        static private bool DeleteKeyInternal(System.UIntPtr a_uintptrKey, string a_strSubKey, bool a_bl32bit)
        {
            string strDebugMessage = "deleting key: " + a_strSubKey;
            try
            {
                OsLog.WriteDebugMessage(strDebugMessage, LogOutput.None);
                int iReturn;
                // The same 32-bit XP test as in GetValue selects RegDeleteKey, which takes no view
                // flag, so a_bl32bit has no effect on that path.
                if(OsCfg.IsWindowsXp() == true && OsCfg.IsOs64bit() == false)
                {
                    iReturn = RegDeleteKey(a_uintptrKey, a_strSubKey);
                }
                else
                {
                    // define a mask for sam flags
                    uint uiFlags = a_bl32bit ? ms_uiWow6432 : (uint)0;
                    // On this path the view flag selects the 32-bit view when requested; otherwise
                    // 0 adds no view flag.
                    iReturn = RegDeleteKeyEx(a_uintptrKey, a_strSubKey, uiFlags, 0);
                }

                if (iReturn != 0)
                {
                    OsLog.WriteMessage("Failed '" + strDebugMessage + "': " + iReturn, LogOutput.None);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("Expection '" + strDebugMessage + "': " + e.Message, LogOutput.None);
                return false;
            }
        }
        #endregion

        #region method KeyToUintptr
        /// <summary>
        /// Builds a predefined root handle by setting the top bit: CurrentUser (1) gives 0x80000001
        /// and CurrentConfig (5) gives 0x80000005.
        /// </summary>
        static private System.UIntPtr KeyToUintptr(Key a_key)
        {
            return new System.UIntPtr((uint)(0x80000000u | (uint)a_key));
        }
        #endregion
    }
    #endregion
}
