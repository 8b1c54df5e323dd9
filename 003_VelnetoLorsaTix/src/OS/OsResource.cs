/*
 * Reads named values from resource bundles embedded in the loaded assemblies, and writes .resx
 * files from loose files or single values. The first lookup scans every non-dynamic assembly for
 * manifest resources whose names end in ".Edres.resources". Under a lock, it builds three parallel
 * lists (bundle name, key as stored, upper-cased key). When the same key appears in more than one
 * bundle, the timestamp in the bundle names decides which entry is kept. Each Get method calls
 * Lookup, which finds the entry's index, reopens its bundle, reads the raw type name and bytes,
 * and passes them to a converter for the requested type. Writing is a Begin, Add..., End sequence
 * around a ResXResourceWriter that is handed around as a plain object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using System.Text;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.OS
{
    /// <summary>
    /// Info resource access
    /// </summary>
	[ComVisible(true)]
    public static class OsResource
    {
        /// <summary>
        /// Guards the one-time scan in HaveAnyResources, so that concurrent first callers cannot
        /// build the lists twice.
        /// </summary>
        private static object ms_objectLock = new object();
        /// <summary>
        /// Becomes true only after a scan has finished, and is never reset. Bundles are scanned
        /// once per process, and assemblies loaded after that scan are not indexed.
        /// </summary>
        private static bool ms_blInit = false;
        private static bool ms_blAnyResources = false;
        /// <summary>
        /// These three lists stay aligned: index i in each refers to the same entry (owning bundle
        /// name, key as stored, key upper-cased with the invariant culture). Every add and remove
        /// must touch all three together.
        /// </summary>
        private static List<string> ms_astrEdresResourceName = null;
        private static List<string> ms_astrResourceNamesReal = null;
        private static List<string> ms_astrResourceNamesSrch = null;

        /// <summary>
        /// Check if a resource exists in the CommonInfo file
        /// </summary>
        public static bool
        Exists(
                string a_strName
                )
        {
            // The match ignores case, and the first call triggers the bundle scan.
            return IndexOf(a_strName) >= 0;
        }
        /// <summary>
        /// Get a bitmap resource, null if not exists
        /// </summary>
        public static Bitmap
        GetBitmap(
                string a_strName
                )
        {
            // Null means the name is missing, or its data could not be turned into a Bitmap.
            return (Bitmap)Lookup(a_strName, LookupType.Bitmap);
        }
        /// <summary>
        /// Get a byte array resource, null if not exists
        /// </summary>
        public static byte[]
        GetBytes(
                string a_strName
                )
        {
            // Null means the name is missing, or its stored type is not a byte array or stream.
            return (byte[])Lookup(a_strName, LookupType.ByteArray);
        }
        /// <summary>
        /// Get an icon resource, null if not exists
        /// </summary>
        public static Icon
        GetIcon(
                string a_strName
                )
        {
            // Null means the name is missing, or its data could not be turned into an Icon.
            return (Icon)Lookup(a_strName, LookupType.Icon);
        }
        /// <summary>
        /// Get a number resource, 0 if not exists
        /// </summary>
        public static int
        GetNumber(
                string a_strName
                )
        {
            // The unboxing cast is valid because Lookup returns a boxed int both for a converted
            // value and for its not-found default of 0.
            return (int)Lookup(a_strName, LookupType.Number);
        }
        /// <summary>
        /// Get a string resource, string.empty if not exists
        /// </summary>
        public static string
        GetString(
                string a_strName
                )
        {
            // Int32 and Boolean resources come back as their text form; a missing or unconvertible
            // entry gives an empty string.
            return (string)Lookup(a_strName, LookupType.String);
        }

        /// <summary>
        /// Create an Edres file from a list of other resource files
        /// </summary>
        public static bool
        CreateResxCreateFromFiles(
                    string a_strFile,
                    List<string> a_astrFiles
                )
        {
            OsLog.WriteDebugMessage("Enter method");

            // The writer is opened once for all files and closed on both the success and the
            // failure path. When one file fails, the files after it are skipped, but the entries
            // already added are still written out by CreateResxEnd.
            object objWriter = CreateResxBegin(a_strFile);
            if (objWriter == null)
            {
                OsLog.WriteMessage("Unable to start writing to file: " + a_strFile);
                return false;
            }

            // Each file's resource name comes from its file name without folder or extension, so
            // "C:\img\logo.png" is stored as "logo".
            foreach (string strFile in a_astrFiles)
            {
                OsLog.WriteDebugMessage("Add resource: " + strFile);
                if (!CreateResxAddFromFile(objWriter, strFile))
                {
                    CreateResxEnd(objWriter);
                    return false;
                }
            }

            CreateResxEnd(objWriter);

            OsLog.WriteDebugMessage("Exit method");
            return true;
        }

        /// <summary>
        /// Create an Edres file
        /// </summary>
        public static object
        CreateResxBegin(
                    string a_strFile
                    )
        {
            try
            {
                // The writer is returned as object; every other CreateResx method checks the
                // object's type before casting it back.
                return new ResXResourceWriter(a_strFile);
            }
            catch (Exception x)
            {
                OsLog.WriteMessage("Error create writer: " + x.Message);
                // A null return is how callers such as CreateResxCreateFromFiles detect that the
                // file could not be opened.
                return null;
            }
        }

        /// <summary>
        /// End creation of Edres file
        /// </summary>
        public static bool
        CreateResxEnd(
                    object a_objResxWriter
                    )
        {
            // Null and wrongly typed writers are rejected with false instead of throwing.
            if (a_objResxWriter == null)
            {
                OsLog.WriteMessage("Writer is null");
                return false;
            }

            if (!(a_objResxWriter is ResXResourceWriter))
            {
                OsLog.WriteMessage("Writer is not a valid object");
                return false;
            }

            // Close generates the .resx content from the resources added so far and releases the
            // file; the writer cannot take more resources after this.
            try
            {
                (a_objResxWriter as ResXResourceWriter).Close();
                return true;
            }
            catch (Exception x)
            {
                OsLog.WriteMessage("Error create writer: " + x.Message);
                return false;
            }
        }

        /// <summary>
        /// Add one file to an Edres file
        /// </summary>
        public static bool
        CreateResxAddFromFile(
                    object a_objResxWriter,
                    string a_strFile,
                    string a_strName = null
                    )
        {
            // The same checks are repeated in CreateResxAddFile, because the typed Add methods can
            // be called directly.
            if (a_objResxWriter == null || !(a_objResxWriter is ResXResourceWriter))
            {
                OsLog.WriteMessage("Writer is not a valid object");
                return false;
            }

            if (string.IsNullOrEmpty(a_strFile))
            {
                OsLog.WriteMessage("File name is not valid");
                return false;
            }

            // Null and empty mean different things: null asks for a name derived from the file
            // name, while an explicit empty name is rejected.
            if (a_strName == string.Empty)
            {
                OsLog.WriteMessage("Resource name is not valid");
                return false;
            }

            string strName;
            string strExt;

            // The name split runs even when a name is supplied, because the extension chooses the
            // resource type below.
            if (!CreateResxName(a_strFile, out strName, out strExt))
            {
                OsLog.WriteMessage("Unable to determine file name");
                return false;
            }

            if (a_strName == null)
            {
                a_strName = strName;
            }

            // The extension is lower-cased, so "LOGO.PNG" and "logo.png" are treated the same.
            // Text-like extensions become UTF-8 strings, image extensions become Bitmaps, "ico"
            // becomes an Icon, and binary extensions become raw bytes. Any other extension fails.
            switch (strExt.ToLowerInvariant())
            {
                default:
                    OsLog.WriteMessage("Not a supported file extension: " + strExt);
                    return false;
                case "edres":
                case "txt":
                    return CreateResxAddStringFromFile(a_objResxWriter, a_strFile, Encoding.UTF8, a_strName);
                case "tif":
                case "png":
                case "bmp":
                case "gif":
                case "jpg":
                case "jpeg":
                case "tiff":
                    return CreateResxAddGraphicFromFile(a_objResxWriter, a_strFile, a_strName);
                case "ico":
                    return CreateResxAddIconFromFile(a_objResxWriter, a_strFile, a_strName);
                case "exe":
                case "dll":
                case "so":
                    return CreateResxAddBytesFromFile(a_objResxWriter, a_strFile, a_strName);
            }
        }

        /// <summary>
        /// Add one file to an Edres file, assume byte array
        /// </summary>
        public static bool
        CreateResxAddBytesFromFile(
                    object a_objResxWriter,
                    string a_strFile,
                    string a_strName = null
                    )
        {
            // The assembly-qualified type name stored in the file reference tells the resource
            // reader which type to build from the referenced file.
            return CreateResxAddFile(a_objResxWriter, a_strFile, a_strName, typeof(byte[]).AssemblyQualifiedName);
        }

        /// <summary>
        /// Add one file to an Edres file, assume graphic
        /// </summary>
        public static bool
        CreateResxAddGraphicFromFile(
                    object a_objResxWriter,
                    string a_strFile,
                    string a_strName = null
                    )
        {
            return CreateResxAddFile(a_objResxWriter, a_strFile, a_strName, typeof(Bitmap).AssemblyQualifiedName);
        }

        /// <summary>
        /// Add one file to an Edres file, assume icon
        /// </summary>
        public static bool
        CreateResxAddIconFromFile(
                    object a_objResxWriter,
                    string a_strFile,
                    string a_strName = null
                    )
        {
            return CreateResxAddFile(a_objResxWriter, a_strFile, a_strName, typeof(Icon).AssemblyQualifiedName);
        }

        /// <summary>
        /// Add one file to an Edres file, assume string
        /// </summary>
        public static bool
        CreateResxAddStringFromFile(
                    object a_objResxWriter,
                    string a_strFile,
                    Encoding a_encoding = null,
                    string a_strName = null
                    )
        {
            // A null encoding is replaced by UTF-8, so string file references always carry an
            // encoding. CreateResxAddFile uses a non-null encoding to pick the encoding-aware
            // ResXFileRef constructor.
            if (a_encoding == null)
            {
                a_encoding = Encoding.UTF8;
            }

            return CreateResxAddFile(a_objResxWriter, a_strFile, a_strName, typeof(string).AssemblyQualifiedName, a_encoding);
        }

        /// <summary>
        /// Add an integer to the Edres file
        /// </summary>
        public static bool
        CreateResxAddIntValue(
                    object  a_objResxWriter,
                    string  a_strName,
                    int    a_iValue
                    )
        {
            // The int is boxed and stored inline in the .resx, not as a reference to a file.
            return CreateResxAddValue(a_objResxWriter, a_strName, a_iValue);
        }

        /// <summary>
        /// Add a string to the Edres file
        /// </summary>
        public static bool
        CreateResxAddStringValue(
                    object a_objResxWriter,
                    string a_strName,
                    string a_strValue
                    )
        {
            return CreateResxAddValue(a_objResxWriter, a_strName, a_strValue);
        }

        /// <summary>
        /// Do we have any resources from the lookups?
        /// </summary>
        private static bool
        HaveAnyResources()
        {
            // The check and the whole build sit inside one lock. A second thread arriving during
            // the first scan waits, then sees ms_blInit set and skips the rebuild.
            lock (ms_objectLock)
            {
                if (!ms_blInit)
                {
                    // Fresh lists are assigned before scanning, so OkToAddResource searches only
                    // entries from this scan.
                    ms_astrEdresResourceName = new List<string>();
                    ms_astrResourceNamesReal = new List<string>();
                    ms_astrResourceNamesSrch = new List<string>();

                    // This also fills ms_dictionaryEdresAssembly, which EdresBundleStream needs to
                    // reopen bundles later.
                    string[] astrNames = EdresBundleNames();

                    ms_blAnyResources = false;

                    foreach (string strName in astrNames)
                    {
                        // The suffix test is case-sensitive, and manifest resources without this
                        // suffix are ignored.
                        if (strName.EndsWith(".Edres.resources"))
                        {
                            // If one bundle cannot be read, the error is logged and the scan moves
                            // on to the next bundle. Entries already taken from the failing bundle
                            // stay in the lists.
                            try
                            {
                                using (Stream streamManifest = EdresBundleStream(strName))
                                {
                                    using (ResourceReader reader = new ResourceReader(streamManifest))
                                    {
                                        // The enumerator yields every key in the bundle;
                                        // OkToAddResource decides which entry wins for keys seen
                                        // before.
                                        IDictionaryEnumerator iDictionaryEnumerator = reader.GetEnumerator();

                                        while (iDictionaryEnumerator.MoveNext())
                                        {
                                            string strResourceName = iDictionaryEnumerator.Key.ToString();
                                            if (OkToAddResource(strResourceName, strName))
                                            {
                                                // All three lists are appended together so their
                                                // indexes stay aligned.
                                                ms_astrEdresResourceName.Add(strName);
                                                ms_astrResourceNamesReal.Add(strResourceName);
                                                ms_astrResourceNamesSrch.Add(strResourceName.ToUpperInvariant());
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception x)
                            {
                                OsLog.WriteMessage("Error reading resources: " + x.Message);
                            }
                        }
                    }

                    // The result is cached, so later calls answer without rescanning.
                    ms_blAnyResources = ms_astrResourceNamesReal.Count > 0;

                    // This is set even when nothing was found or a bundle failed, so a failed scan
                    // is not retried.
                    ms_blInit = true;
                }
            }

            // The field is read after the lock is released; it is only written before ms_blInit
            // becomes true.
            return ms_blAnyResources;
        }

        /// <summary>
        /// Don't need a lock because this always called within a lock of ms_objectLock
        /// </summary>
        private static bool
        OkToAddResource(
            string  a_strResourceName,
            string  a_strEdresName
            )
        {
            // The upper-cased search list finds an earlier entry with the same key regardless of
            // case.
            int i = ms_astrResourceNamesSrch.IndexOf(a_strResourceName.ToUpperInvariant());
            if (i < 0)
            {
                OsLog.WriteDebugMessage("Add resource: " + a_strResourceName + " in: " + a_strEdresName);
                return true;
            }

            // Bundle timestamps decide between duplicates. If the stored entry's bundle is
            // strictly later, the new one is dropped. On an equal or earlier stamp, the new bundle
            // replaces it, so on a tie the bundle scanned last wins.
            DateTime dtCurrent = ResourceTime(ms_astrEdresResourceName[i]);
            DateTime dtNew = ResourceTime(a_strEdresName);
            if (dtCurrent > dtNew)
            {
                OsLog.WriteDebugMessage("Keeping resource we already have: " + a_strResourceName + " in: " + a_strEdresName);
                return false;
            }

            OsLog.WriteDebugMessage("Remove previous resource we already have: " + a_strResourceName + " in: " + a_strEdresName);

            // The old entry is removed from all three lists, and the caller then appends the new
            // one at the end. List order changes, but the lists stay aligned.
            ms_astrEdresResourceName.RemoveAt(i);
            ms_astrResourceNamesReal.RemoveAt(i);
            ms_astrResourceNamesSrch.RemoveAt(i);
            return true;
        }

        /// <summary>
        /// The time portion of the Edres filename
        /// </summary>
        private static DateTime
        ResourceTime(
            string a_strEdresResource
            )
        {
            // The stamp is the third part from the end. "A.B.Edres.resources" splits into A, B,
            // Edres, resources, so B is parsed. ParseExact needs exactly 17 digits in
            // year-to-millisecond order; any other text throws, which ends the current bundle's
            // scan in HaveAnyResources' catch.
            string[] astrParts = a_strEdresResource.Split(new string[] { "." }, StringSplitOptions.None);
            // Names ending in ".Edres.resources" always split into at least three parts; shorter
            // names are logged and given the current time.
            if (astrParts.Length < 3)
            {
                OsLog.WriteMessage("Invalid Resource: " + a_strEdresResource);
                return DateTime.Now;
            }

            return DateTime.ParseExact(astrParts[astrParts.Length - 3], "yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Get the index of the resource, a negative number means not found
        /// </summary>
        private static int
        IndexOf(
                string a_strName
                )
        {
            // This triggers the scan on first use; without any resources every name is reported as
            // not found.
            if (!HaveAnyResources())
            {
                return -1;
            }

            // The search key is upper-cased the same way as the stored keys, so "Logo" matches
            // "LOGO". The first matching index is returned.
            return ms_astrResourceNamesSrch.IndexOf(a_strName.ToUpperInvariant());
        }

        /// <summary>
        /// Selects the converter in Lookup and the not-found default returned to the public Get
        /// methods.
        /// </summary>
        private enum LookupType
        {
            ByteArray,
            /// <summary>
            /// Graphic image
            /// </summary>
            Bitmap,
            /// <summary>
            /// Icon
            /// </summary>
            Icon,
            Number,
            String
        }

        /// <summary>
        /// Only lets System.Drawing types through when deserializing images and icons
        /// </summary>
        private sealed class DrawingTypesBinder : SerializationBinder
        {
            /// <summary>
            /// Only a type name starting "System.Drawing." from an assembly whose full name starts
            /// "System.Drawing," is resolved. The comma stops longer assembly names that merely
            /// start with that text. Every other type throws, and the converters' catch blocks turn
            /// that into a null result.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName != null && assemblyName != null && typeName.StartsWith("System.Drawing.") && assemblyName.StartsWith("System.Drawing,"))
                {
                    return Type.GetType(typeName + ", " + assemblyName);
                }

                throw new SerializationException("Type not allowed: " + typeName);
            }
        }

        /// <summary>
        /// Lookup a value, a default of null/0 means not found
        /// </summary>
        private static object
        Lookup(
                string a_strName,
                LookupType a_lookuptype
                )
        {
            int i;
            // A missing name skips straight to the defaults below.
            if ((i = IndexOf(a_strName)) < 0)
            {
                OsLog.WriteDebugMessage("Resource does not exists: " + a_strName);
            }
            else
            {
                try
                {
                    // The bundle is reopened on every lookup; only the index lists are kept
                    // between calls.
                    using (Stream streamManifest = EdresBundleStream(ms_astrEdresResourceName[i]))
                    {
                        using (ResourceReader reader = new ResourceReader(streamManifest))
                        {
                            string strType = null;
                            byte[] abData = null;

                            // GetResourceData returns the stored type name and raw bytes without
                            // deserializing them. Primitive types come back with names like
                            // "ResourceTypeCode.String"; other types come back with their type
                            // name. The converters branch on that name.
                            reader.GetResourceData(ms_astrResourceNamesReal[i], out strType, out abData);

                            // Each case returns from inside both using blocks, so the reader and
                            // stream are disposed once the converter is done.
                            switch (a_lookuptype)
                            {
                                default:
                                    OsLog.WriteMessage("Unsupported type: " + a_lookuptype.ToString());
                                    return null;
                                case LookupType.ByteArray:
                                    return LookupByteArray(a_strName, strType, abData);
                                case LookupType.Bitmap:
                                    return LookupBitmap(a_strName, strType, abData);
                                case LookupType.Icon:
                                    return LookupIcon(a_strName, strType, abData);
                                case LookupType.Number:
                                    return LookupNumber(a_strName, strType, abData);
                                case LookupType.String:
                                    return LookupString(a_strName, strType, abData);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as a key missing from its bundle, is logged and falls
                    // through to the defaults.
                    OsLog.WriteMessage("Unexpected error: " + a_strName + "\r\n" + ex.Message);
                }
            }

            // These defaults match the casts in the public Get methods: null for reference types,
            // a boxed 0 for numbers, an empty string for strings.
            switch (a_lookuptype)
            {
                default:
                    OsLog.WriteMessage("Unsupported type: " + a_lookuptype.ToString());
                    return null;
                case LookupType.ByteArray:
                    return null;
                case LookupType.Bitmap:
                    return null;
                case LookupType.Icon:
                    return null;
                case LookupType.Number:
                    return 0;
                case LookupType.String:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Convert a byte array into a Bitmap
        /// </summary>
        private static Bitmap
        LookupBitmap(
            string      a_strName,
            string      a_strType,
            byte[]      a_abData
            )
        {
            try
            {
                // Stream resources hold a 4-byte length read with BitConverter, followed by the
                // data. For a 104-byte buffer with prefix 100, the Bitmap is read from bytes 4
                // through 103.
                if (a_strType == "ResourceTypeCode.Stream")
                {
                    int length = BitConverter.ToInt32(a_abData, 0);
                    // The stream must stay open for the lifetime of the Bitmap.
                    MemoryStream stream = new MemoryStream(a_abData, 4, length);
                    return new Bitmap(stream);

                }
                else if (a_strType.StartsWith(typeof(Bitmap).ToString()))
                {
                    // Serialized Bitmap objects are rebuilt with BinaryFormatter, restricted by
                    // DrawingTypesBinder to System.Drawing types.
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new DrawingTypesBinder();
                    using (MemoryStream ms = new MemoryStream(a_abData))
                    {
                        return (Bitmap)bf.Deserialize(ms);
                    }
                }
                else
                {
                    OsLog.WriteMessage("Not a bitmap object: " + a_strName + " + is: " + a_strType);
                }
            }
            catch
            {
                // Any exception, including a type refused by the binder, is logged, and the method
                // returns null.
                OsLog.WriteMessage("Unable to convert to a bitmap object: " + a_strName + " + is: " + a_strType);
            }

            return null;
        }

        /// <summary>
        /// Convert a byte array into a byte array
        /// </summary>
        private static byte[]
        LookupByteArray(
            string      a_strName,
            string      a_strType,
            byte[]      a_abData
            )
        {
            try
            {
                // The length prefix is read before the type check. A buffer shorter than 4 bytes
                // throws here, so the method returns null from the catch.
                int length = BitConverter.ToInt32(a_abData, 0);
                if (a_strType == "ResourceTypeCode.ByteArray")
                {
                    // The prefix must equal the bytes that follow it. With 10 bytes and prefix 6,
                    // bytes 4 to 9 are returned. With 10 bytes and prefix 9, the whole buffer is
                    // returned, prefix included.
                    if (length != (a_abData.Length - 4))
                    {
                        OsLog.WriteDebugMessageAlways("Byte array does not have length in first 4 bytes: " + a_strName + " + is: " + a_strType);
                        return a_abData;
                    }

                    byte[] abResult = new byte[length];
                    for (int i = 0; i < length; i++)
                    {
                        abResult[i] = a_abData[i + 4];
                    }

                    return abResult;
                }
                else if (a_strType == "ResourceTypeCode.Stream")
                {
                    // Stream data uses the prefix as is. If the prefix is larger than the bytes
                    // present, Array.Copy throws and the method returns null.
                    byte[] abResult = new byte[BitConverter.ToInt32(a_abData, 0)];
                    Array.Copy(a_abData, 4, abResult, 0, abResult.Length);
                    return abResult;
                }
                else
                {
                    OsLog.WriteMessage("Not a supported byte array type: " + a_strName + " + is: " + a_strType);
                }
            }
            catch (Exception x)
            {
                OsLog.WriteMessage("Unable to convert to a byte[] object: " + a_strName + " + is: " + a_strType + " - " + x.Message);
            }

            return null;
        }

        /// <summary>
        /// Convert a byte array into an Icon
        /// </summary>
        private static Icon
        LookupIcon(
            string      a_strName,
            string      a_strType,
            byte[]      a_abData
            )
        {
            try
            {
                // Same length-prefixed layout as the Bitmap case, but here the stream is disposed
                // as soon as the Icon constructor returns.
                if (a_strType == "ResourceTypeCode.Stream")
                {
                    int length = BitConverter.ToInt32(a_abData, 0);
                    using (MemoryStream stream = new MemoryStream(a_abData, 4, length))
                    {
                        return new Icon(stream);
                    }

                }
                else if (a_strType.StartsWith(typeof(Icon).ToString()))
                {
                    // Serialized Icon objects go through the same binder as Bitmaps, so
                    // non-drawing types are refused.
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new DrawingTypesBinder();
                    using (MemoryStream ms = new MemoryStream(a_abData))
                    {
                        return (Icon)bf.Deserialize(ms);
                    }
                }
                else
                {
                    OsLog.WriteMessage("Not an icon object: " + a_strName + " + is: " + a_strType);
                }
            }
            catch
            {
                // Refused types and malformed data both end here and give null.
                OsLog.WriteMessage("Unable to convert to an icon object: " + a_strName + " + is: " + a_strType);
            }

            return null;
        }

        /// <summary>
        /// Convert a byte array into a number
        /// </summary>
        private static int
        LookupNumber(
            string      a_strName,
            string      a_strType,
            byte[]      a_abData
            )
        {
            try
            {
                // String resources start with a length prefix that BinaryReader.ReadString
                // understands. The text is then parsed by Convert.ToInt32 with the current
                // culture, so "42" gives 42 and non-numeric text throws and gives 0.
                if ((a_strType == typeof(string).ToString()) || (a_strType == "ResourceTypeCode.String"))
                {
                    using (MemoryStream mStream = new MemoryStream(a_abData))
                    {
                        using (BinaryReader bReader = new BinaryReader(mStream))
                        {
                            return Convert.ToInt32(bReader.ReadString());
                        }
                    }
                }
                else if (a_strType == "ResourceTypeCode.Int32")
                {
                    // The raw 4 bytes are the value itself, with no length prefix.
                    return BitConverter.ToInt32(a_abData, 0);
                }
                else if (a_strType == "ResourceTypeCode.Boolean")
                {
                    // True maps to 1 and false to 0.
                    return BitConverter.ToBoolean(a_abData, 0) ? 1 : 0;
                }

                // Any other stored type is logged and returns 0, so a result of 0 cannot tell a
                // stored zero from a failure.
                OsLog.WriteMessage("Not a number object: " + a_strName + " + is: " + a_strType);
            }
            catch
            {
                OsLog.WriteMessage("Unable to convert to a number object: " + a_strName + " + is: " + a_strType);
            }

            return 0;
        }

        /// <summary>
        /// Convert a byte array into a string
        /// </summary>
        private static string
        LookupString(
            string      a_strName,
            string      a_strType,
            byte[]      a_abData
            )
        {
            try
            {
                // Same length-prefixed string decoding as LookupNumber, returned without parsing.
                if ((a_strType == typeof(string).ToString()) || (a_strType == "ResourceTypeCode.String"))
                {
                    using (MemoryStream mStream = new MemoryStream(a_abData))
                    {
                        using (BinaryReader bReader = new BinaryReader(mStream))
                        {
                            return bReader.ReadString();
                        }
                    }
                }
                else if (a_strType == "ResourceTypeCode.Int32")
                {
                    // Int32 values become their decimal text, and Booleans become "True" or
                    // "False".
                    return Convert.ToString(BitConverter.ToInt32(a_abData, 0));
                }
                else if (a_strType == "ResourceTypeCode.Boolean")
                {
                    return Convert.ToString(BitConverter.ToBoolean(a_abData, 0));
                }

                OsLog.WriteMessage("Not a string object: " + a_strName + " + is: " + a_strType);
            }
            catch
            {
                OsLog.WriteMessage("Unable to convert to a string object: " + a_strName + " + is: " + a_strType);
            }

            // Unsupported types and failures both return an empty string, which matches the
            // not-found default in Lookup.
            return string.Empty;
        }

        /// <summary>
        /// Add an object to an Edres file
        /// </summary>
        private static bool
        CreateResxAddValue(
                    object  a_objResxWriter,
                    string  a_strName,
                    object  a_objValue
                    )
        {
            if (a_objResxWriter == null || !(a_objResxWriter is ResXResourceWriter))
            {
                OsLog.WriteMessage("Writer is not a valid object");
                return false;
            }

            // Unlike the file-based methods, a name is required here because there is no file name
            // to derive one from.
            if (string.IsNullOrEmpty(a_strName))
            {
                OsLog.WriteMessage("Resource name is not valid");
                return false;
            }

            // A null value is rejected before ResXDataNode is created.
            if (a_objValue == null)
            {
                OsLog.WriteMessage("Resource value is not valid");
                return false;
            }

            // ResXDataNode keeps the value inline in the .resx. An exception from AddResource is
            // logged and reported as false instead of propagating.
            try
            {
                OsLog.WriteDebugMessage("Add resource " + a_strName);
                (a_objResxWriter as ResXResourceWriter).AddResource(new ResXDataNode(a_strName, a_objValue));
                return true;
            }
            catch (Exception x)
            {
                OsLog.WriteMessage("Error adding resource " + a_strName + ": " + x.Message);
            }

            return false;
        }

        /// <summary>
        /// Adds a ResXFileRef, which records the file path and target type instead of reading the
        /// file now. The file's contents are loaded when the .resx is read or compiled. A null name
        /// is replaced by one derived from the file name.
        /// </summary>
        private static bool
        CreateResxAddFile(
                    object a_objResxWriter,
                    string a_strFile,
                    string a_strName,
                    string a_strType,
                    Encoding a_encoding = null
                    )
        {
            if (a_objResxWriter == null || !(a_objResxWriter is ResXResourceWriter))
            {
                OsLog.WriteMessage("Writer is not a valid object");
                return false;
            }

            if (string.IsNullOrEmpty(a_strFile))
            {
                OsLog.WriteMessage("File name is not valid");
                return false;
            }

            // An empty name is rejected, while null falls through to derivation below.
            if (a_strName == string.Empty)
            {
                OsLog.WriteMessage("Resource name is not valid");
                return false;
            }

            if (a_strName == null)
            {
                string strName;
                string strExt;

                // Here the extension is discarded; only the derived name is used.
                if (!CreateResxName(a_strFile, out strName, out strExt))
                {
                    OsLog.WriteMessage("Unable to determine file name");
                    return false;
                }

                a_strName = strName;
            }

            try
            {
                ResXFileRef fileRef;
                // Only string references pass an encoding. Bytes, Bitmaps and Icons use the
                // two-argument constructor.
                if (a_encoding == null)
                {
                    OsLog.WriteDebugMessage("Add resource " + a_strName + " from " + a_strFile);
                    fileRef = new ResXFileRef(a_strFile, a_strType);
                }
                else
                {
                    OsLog.WriteDebugMessage("Add resource " + a_strName + " from " + a_strFile + "(" + a_encoding.ToString() + ")");
                    fileRef = new ResXFileRef(a_strFile, a_strType, a_encoding);
                }

                (a_objResxWriter as ResXResourceWriter).AddResource(new ResXDataNode(a_strName, fileRef));
                return true;
            }
            catch (Exception x)
            {
                OsLog.WriteMessage("Error adding resource " + a_strName + ": " + x.Message);
            }

            return false;
        }

        /// <summary>
        /// Splits a path into a bare file name and an extension. "dir/sub/logo.png" gives "logo"
        /// and "png", and "archive.tar.gz" gives "archive.tar" and "gz". Paths without a dot, or
        /// whose last dot is not inside the final path segment, fail with both outputs null.
        /// </summary>
        private static bool
        CreateResxName(
            string      a_strFile,
            out string  a_strName,
            out string  a_strExt
            )
        {
            // Get file extension
            int iDotIndex = a_strFile.LastIndexOf('.');
            // A path with no dot at all has no extension and is rejected.
            if (iDotIndex < 0)
            {
                OsLog.WriteMessage("Not file extension: " + a_strFile);
                a_strName = null;
                a_strExt = null;
                return false;
            }

            // Everything after the last dot is the extension, which may be empty when the path
            // ends in a dot.
            a_strExt = a_strFile.Substring(iDotIndex + 1);

            // Get filename
            int iDirIndex = a_strFile.Replace('/', '\\').LastIndexOf('\\');
            // After the increment, iDirIndex is the start of the final segment: 0 when there is no
            // separator, otherwise the character after the last one.
            if (iDirIndex < 0) iDirIndex = -1;
            iDirIndex++;

            // This rejects names that would be empty: ".hidden" gives 0 for both indexes, and
            // "dir.v2\file" has its last dot before the last separator.
            if (iDirIndex >= iDotIndex)
            {
                OsLog.WriteMessage("Not a supported file name: " + a_strFile + " <" + iDirIndex.ToString() + "," + iDotIndex.ToString() + ">");
                a_strName = null;
                a_strExt = null;
                return false;
            }

            // The name is the text between the final separator and the last dot.
            a_strName = a_strFile.Substring(iDirIndex, iDotIndex - iDirIndex);

            return true;
        }

        /// <summary>
        /// The assembly that holds each bundle. Bundles are looked for in every assembly loaded in
        /// the process, not only in this library: the programs embed their own bundles and load
        /// this class from the shared library. A bundle name seen twice keeps its first assembly.
        /// </summary>
        private static Dictionary<string, Assembly> ms_dictionaryEdresAssembly = new Dictionary<string, Assembly>();

        /// <summary>
        /// Adds each manifest resource name from every loaded non-dynamic assembly, keeping the
        /// first assembly seen for a name. It returns all names, not only bundles; HaveAnyResources
        /// filters by suffix. Dynamic assemblies are skipped because they do not support listing
        /// manifest resources.
        /// </summary>
        private static string[] EdresBundleNames()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }
                foreach (string strName in assembly.GetManifestResourceNames())
                {
                    if (!ms_dictionaryEdresAssembly.ContainsKey(strName))
                    {
                        ms_dictionaryEdresAssembly[strName] = assembly;
                    }
                }
            }
            // Copies the keys into a new array, so the caller's loop does not depend on the
            // dictionary staying unchanged.
            return new List<string>(ms_dictionaryEdresAssembly.Keys).ToArray();
        }

        private static Stream EdresBundleStream(string a_strName)
        {
            // Reopens the named resource from the assembly recorded during the scan.
            return ms_dictionaryEdresAssembly[a_strName].GetManifestResourceStream(a_strName);
        }
    }
}
