/*
 * Reads MAPI properties from the COM objects behind appointments and other items by calling
 * MAPI32.DLL directly. A GetProperty or GetNamedProperty call passes a tag to GetRawProperty. That
 * method initializes MAPI, queries IMAPIProp, fetches one property with HrGetOneProp, copies it
 * into SPropValue or SPropBinaryValue and lets the tag convert it, then frees everything and
 * uninitializes MAPI. A named property is first resolved through GetIDsFromNames, and the
 * NamedProperty's type is joined onto the returned id. NativeMapiProvider reads the process
 * bitness once and picks the 32-bit decorated or 64-bit plain entry points from it.
 */
using System;
using System.Runtime.InteropServices;
using Tallerel;
using Tallerel.Utils;

namespace QuabeLio.Mapi
{
    public class MapiHelper
    {
        private const int S_OK = 0;
        private const uint STGM_READ = 0u;
        private const uint MAPI_MODIFY = 1u;
        private const uint MAPI_FORCE_ACCESS = 0x80000u;
        private const uint MAPI_CREATE = 2u;

        /// <summary>
        /// Property types sit in the low 16 bits of a tag; PROP_TAG joins one of these onto a
        /// property id, and PropTag.CreateFrom maps the same values back to tag classes.
        /// </summary>
        internal const uint PT_LONG = 3u;
        internal const uint PT_STRING8 = 30u;
        internal const uint PT_SYSTIME = 64u;
        internal const uint PT_BINARY = 258u;

        /// <summary>
        /// MNID_ID marks a MAPINAMEID whose name is the numeric lID rather than a string.
        /// </summary>
        private const uint MNID_ID = 0u;
        private const uint MIND_STRING = 1u;

        private const string IID_IMAPISession = "00020300-0000-0000-C000-000000000046";
        private const string IID_IMAPIProp = "00020303-0000-0000-C000-000000000046";
        private const string IID_IMAPITable = "00020301-0000-0000-C000-000000000046";
        private const string IID_IMAPIMsgStore = "00020306-0000-0000-C000-000000000046";
        private const string IID_IMAPIFolder = "0002030C-0000-0000-C000-000000000046";
        private const string IID_IMAPISpoolerService = "0002031E-0000-0000-C000-000000000046";
        private const string IID_IMAPIStatus = "0002031E-0000-0000-C000-000000000046";
        private const string IID_IMessage = "00020307-0000-0000-C000-000000000046";
        private const string IID_IAddrBook = "00020309-0000-0000-C000-000000000046";
        private const string IID_IProfSect = "00020304-0000-0000-C000-000000000046";
        private const string IID_IMAPIContainer = "0002030B-0000-0000-C000-000000000046";
        private const string IID_IABContainer = "0002030D-0000-0000-C000-000000000046";
        private const string IID_IMsgServiceAdmin = "0002031D-0000-0000-C000-000000000046";
        private const string IID_IProfAdmin = "0002031C-0000-0000-C000-000000000046";
        private const string IID_IMailUser = "0002030A-0000-0000-C000-000000000046";
        private const string IID_IDistList = "0002030E-0000-0000-C000-000000000046";
        private const string IID_IAttachment = "00020308-0000-0000-C000-000000000046";
        private const string IID_IMAPIControl = "0002031B-0000-0000-C000-000000000046";
        private const string IID_IMAPILogonRemote = "00020346-0000-0000-C000-000000000046";
        private const string IID_IMAPIForm = "00020327-0000-0000-C000-000000000046";

        public const string PSETID_Appointment = "00062002-0000-0000-C000-000000000046";
        public const string PSETID_Task = "00062003-0000-0000-C000-000000000046";
        public const string PSETID_Address = "00062004-0000-0000-C000-000000000046";
        public const string PSETID_Common = "00062008-0000-0000-C000-000000000046";
        public const string PSETID_Log = "0006200A-0000-0000-C000-000000000046";
        public const string PSETID_Meeting = "6ED8DA90-450B-101B-98DA-00AA003F1305";
        public const string PS_PUBLIC_STRINGS = "00020329-0000-0000-C000-000000000046";
        public const string PS_INTERNET_HEADERS = "00020386-0000-0000-C000-000000000046";

        /// <summary>
        /// Set in MAPIINIT_0 so MAPIInitialize does not initialize COM on the calling thread.
        /// </summary>
        private const uint MAPI_NO_COINIT = 8u;
        private const uint MAPI_INIT_VERSION = 0u;

        private static readonly IntPtr NULL = IntPtr.Zero;
        /// <summary>
        /// Static and shared by all MapiHelper instances; it keeps no per-call state, only the
        /// choice of entry points.
        /// </summary>
        private static readonly NativeMapiProvider MapiProvider = new NativeMapiProvider();

        /// <summary>
        /// The OutlookMapiObject is disposed when the using block ends, after GetRawProperty has
        /// already converted the value, so the result does not depend on the object staying alive.
        /// </summary>
        public BinaryPropertyValue GetProperty(OutlookAppointmentItem appointment, BinaryPropTag propertyTag)
        {
            using (OutlookMapiObject mapiObject = appointment.MapiObject)
            {
                return GetProperty(mapiObject.Item, propertyTag);
            }
        }

        /// <summary>
        /// Binary values are read through SPropBinaryValue, whose byte count and pointer follow the
        /// tag; the tag's ConvertRawValue builds the BinaryPropertyValue from them.
        /// </summary>
        public BinaryPropertyValue GetProperty(object mapiObject, BinaryPropTag propertyTag)
        {
            return GetRawProperty<SPropBinaryValue, BinaryPropertyValue>(mapiObject, propertyTag.PropertyCode, propertyTag.ConvertRawValue);
        }

        public TReturn GetProperty<TReturn>(OutlookAppointmentItem appointment, SPropValuePropTag<TReturn> propertyTag)
        {
            using (OutlookMapiObject mapiObject = appointment.MapiObject)
            {
                return GetProperty(mapiObject.Item, propertyTag);
            }
        }

        /// <summary>
        /// Fixed-size values such as long, time or a string8 pointer are read through SPropValue
        /// and converted by the tag's ConvertRawValue.
        /// </summary>
        public TReturn GetProperty<TReturn>(object mapiObject, SPropValuePropTag<TReturn> propertyTag)
        {
            return GetRawProperty<SPropValue, TReturn>(mapiObject, propertyTag.PropertyCode, propertyTag.ConvertRawValue);
        }

        /// <summary>
        /// Two steps, each opening its own OutlookMapiObject: resolve the name to a typed tag, then
        /// read that tag like any other property.
        /// </summary>
        public TReturn GetNamedProperty<TReturn>(OutlookAppointmentItem appointment, NamedProperty<SPropValuePropTag<TReturn>> namedProperty)
        {
            var propertyTag = GetPropertyTagForNamedProperty<SPropValuePropTag<TReturn>>(appointment, namedProperty);
            return GetProperty(appointment, propertyTag);
        }

        /// <summary>
        /// The overloads below fix the tag class, so a SysTime, long or binary named property is
        /// read as DateTime, long or BinaryPropertyValue without a generic argument.
        /// </summary>
        public DateTime GetNamedProperty(OutlookAppointmentItem appointment, SysTimeNamedProperty namedProperty)
        {
            var propertyTag = GetPropertyTagForNamedProperty<SysTimePropTag>(appointment, namedProperty);
            return GetProperty<DateTime>(appointment, propertyTag);
        }

        public long GetNamedProperty(OutlookAppointmentItem appointment, LongNamedProperty namedProperty)
        {
            var propertyTag = GetPropertyTagForNamedProperty<LongPropTag>(appointment, namedProperty);
            return GetProperty<long>(appointment, propertyTag);
        }

        public BinaryPropertyValue GetNamedProperty(OutlookAppointmentItem appointment, BinaryNamedProperty namedProperty)
        {
            var propertyTag = GetPropertyTagForNamedProperty<BinaryPropTag>(appointment, namedProperty);
            return GetProperty(appointment, propertyTag);
        }

        /// <summary>
        /// Returns default(T), converted, when the object is null, the interface is missing, the
        /// property is absent or any exception occurs. So a zero or empty result cannot be told
        /// apart from a missing property.
        /// </summary>
        private TReturn GetRawProperty<T, TReturn>(object mapiObject, uint propertyTag, Func<T, TReturn> convert) where T : struct
        {
            // Every pointer starts as NULL so the finally block releases only what was actually
            // obtained, whichever step returns or throws.
            IntPtr unknown = NULL;
            IntPtr mapiProp = NULL;
            IntPtr propValue = NULL;
            IntPtr mapiInit = NULL;

            // This return comes before the try, so no MAPIInitialize/MAPIUninitialize pair runs
            // for a null object.
            if (mapiObject == null)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_585, "MAPIObject was null");
                return convert(default(T));
            }

            try
            {
                // The init struct is copied into unmanaged memory for MAPIInitialize, and that
                // copy is freed with FreeHGlobal in the finally block.
                var init = new MAPIINIT_0 { ulFlags = MAPI_NO_COINIT, ulVersion = MAPI_INIT_VERSION };
                mapiInit = Pointers.ToIntPtr(init);
                MAPIInitialize(mapiInit);

                // This IUnknown and the IMAPIProp pointer from QueryInterface each hold a
                // reference, and the finally block releases both.
                unknown = Marshal.GetIUnknownForObject(mapiObject);
                var iid = new Guid(IID_IMAPIProp);
                if (Marshal.QueryInterface(unknown, ref iid, out mapiProp) != S_OK)
                {
                    return convert(default(T));
                }

                if (mapiProp == NULL)
                {
                    return convert(default(T));
                }

                // The result is a MAPI-allocated SPropValue. It is copied and converted to a
                // managed value before the finally block frees it with MAPIFreeBuffer.
                HrGetOneProp(mapiProp, propertyTag, out propValue);
                if (propValue == NULL)
                {
                    return convert(default(T));
                }

                // Only the fixed-size struct is copied. For binary and string8 values the struct
                // holds a pointer into the buffer that is freed below, so it is converted here,
                // while the buffer is still allocated.
                return convert((T)Marshal.PtrToStructure(propValue, typeof(T)));
            }
            catch (Exception ex)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_586, "Exception occurred in GetRawProperty", ex);
                return convert(default(T));
            }
            finally
            {
                // Buffers and references are released first; MAPIUninitialize comes last and
                // balances the MAPIInitialize made at the start of this call.
                if (propValue != NULL)
                {
                    MAPIFreeBuffer(propValue);
                }
                if (mapiInit != NULL)
                {
                    Marshal.FreeHGlobal(mapiInit);
                }
                if (mapiProp != NULL)
                {
                    Marshal.Release(mapiProp);
                }
                if (unknown != NULL)
                {
                    Marshal.Release(unknown);
                }
                MAPIUninitialize();
            }
        }

        /// <summary>
        /// The resolved id is turned into a tag object by its type bits and cast to T. Example: a
        /// SysTimeNamedProperty yields an id ending in 0040, CreateFrom builds a SysTimePropTag and
        /// the cast succeeds; a different supported type gives null and the ArgumentException. An
        /// id of 0 ends in 0000, which CreateFrom rejects with NotSupportedException.
        /// </summary>
        private T GetPropertyTagForNamedProperty<T>(OutlookAppointmentItem appointment, NamedProperty namedProperty) where T : PropTag
        {
            var propertyTag = PropTag.CreateFrom(GetPropertyTagIdForNamedProperty(appointment, namedProperty)) as T;
            if (propertyTag == null)
            {
                throw new ArgumentException("The value of the named property is not of the expected type");
            }

            return propertyTag;
        }

        private uint GetPropertyTagIdForNamedProperty(OutlookAppointmentItem appointment, NamedProperty namedProperty)
        {
            using (OutlookMapiObject mapiObject = appointment.MapiObject)
            {
                // Only the Appointment and Meeting sets are accepted for appointments; any other
                // set throws before any MAPI call is made.
                if (namedProperty.PropertySet != PropertySet.Appointment && namedProperty.PropertySet != PropertySet.Meeting)
                {
                    throw new ArgumentException("Appointments do not support the property set of the supplied named property");
                }

                return GetPropertyTagIdForNamedProperty(mapiObject.Item, namedProperty);
            }
        }

        /// <summary>
        /// Null arguments throw. After that, 0 is returned when the object does not implement
        /// IMAPIProp, when GetIDsFromNames fails, or when any step throws, because the empty catch
        /// falls through to the final return.
        /// </summary>
        protected virtual uint GetPropertyTagIdForNamedProperty(object mapiObject, NamedProperty namedProperty)
        {
            if (mapiObject == null)
            {
                throw new ArgumentNullException("mapiObject");
            }
            if (namedProperty == null)
            {
                throw new ArgumentNullException("namedProperty");
            }

            uint propertyTagId = 0u;
            IntPtr nameId = NULL;
            IntPtr propTags = NULL;
            // Resolved before the try, so a failure here reaches the caller instead of becoming 0.
            Guid propertySetGuid = GetPropertySetNameSpace(namedProperty.PropertySet);
            IntPtr guidPointer = NULL;
            IntPtr mapiInit = NULL;

            try
            {
                var init = new MAPIINIT_0 { ulFlags = MAPI_NO_COINIT, ulVersion = MAPI_INIT_VERSION };
                mapiInit = Pointers.ToIntPtr(init);
                MAPIInitialize(mapiInit);

                Bitness bitness = Tallerel.Utils.OperatingSystem.GetProcessBitness();
                // MAPINAMEID must match the process layout, so the struct type, and with it the
                // buffer size, follows the bitness.
                Type nameIdType = bitness == Bitness.x32 ? typeof(MAPINAMEID_lID_32Bit) : typeof(MAPINAMEID_lID_64Bit);
                // This buffer comes from MAPI and is freed with MAPIFreeBuffer in the finally
                // block, not with FreeHGlobal.
                if (MAPIAllocateBuffer((uint)Marshal.SizeOf(nameIdType), out nameId) != S_OK)
                {
                    throw new Exception("Could not allocate memory buffer.");
                }

                // lpguid needs an unmanaged pointer, so the GUID is copied to HGlobal memory,
                // which is freed in the finally block after the lookup.
                guidPointer = Pointers.ToIntPtr(propertySetGuid);
                if (bitness == Bitness.x32)
                {
                    var nameId32 = new MAPINAMEID_lID_32Bit { lpguid = guidPointer, ulKind = MNID_ID, lID = namedProperty.PropertyName };
                    Marshal.StructureToPtr(nameId32, nameId, true);
                }
                else
                {
                    var nameId64 = new MAPINAMEID_lID_64Bit { lpguid = guidPointer, ulKind = MNID_ID, lID = namedProperty.PropertyName };
                    Marshal.StructureToPtr(nameId64, nameId, true);
                }

                // The cast is a runtime COM interface query; an object without IMAPIProp yields 0.
                var mapiProp = mapiObject as IMAPIProp;
                if (mapiProp == null)
                {
                    return 0u;
                }

                // Passing nameId by ref gives MAPI the address of the single pointer, read as an
                // array of one MAPINAMEID pointer to match the count of 1.
                if (mapiProp.GetIDsFromNames(1u, ref nameId, 0u, out propTags) != S_OK)
                {
                    return 0u;
                }

                // Only the first tag of the returned array is read; the array itself is MAPI
                // memory freed in the finally block.
                propertyTagId = Pointers.FromIntPtr<SPropTagArray>(propTags, false).aulPropTag;
                // The returned tag's type bits are dropped and the named property's own type is
                // put in. Example: a returned 0x80010000 gives id 0x8001, and with PT_SYSTIME
                // (0x40) the tag becomes 0x80010040.
                return PROP_TAG(namedProperty.PropType, PROP_ID(propertyTagId));
            }
            catch (Exception)
            {
            }
            finally
            {
                if (nameId != NULL)
                {
                    MAPIFreeBuffer(nameId);
                }
                if (propTags != NULL)
                {
                    MAPIFreeBuffer(propTags);
                }
                if (guidPointer != NULL)
                {
                    Marshal.FreeHGlobal(guidPointer);
                }
                if (mapiInit != NULL)
                {
                    Marshal.FreeHGlobal(mapiInit);
                }
                MAPIUninitialize();
            }

            return propertyTagId;
        }

        /// <summary>
        /// Finds the enum member by name and reads its PropertySetNamespaceAttribute, whose string
        /// becomes the GUID; a value with no named member or no attribute makes this throw.
        /// </summary>
        private static Guid GetPropertySetNameSpace(PropertySet propertySet)
        {
            var field = typeof(PropertySet).GetField(Enum.GetName(typeof(PropertySet), propertySet));
            var attribute = (PropertySetNamespaceAttribute)Attribute.GetCustomAttribute(field, typeof(PropertySetNamespaceAttribute));
            return new Guid(attribute.NameSpaceId);
        }

        /// <summary>
        /// The upper 16 bits of a tag hold the id: 0x80010040 &gt;&gt; 16 is 0x8001.
        /// </summary>
        private static uint PROP_ID(uint propTag)
        {
            return propTag >> 16;
        }

        /// <summary>
        /// Inverse of PROP_ID: 0x8001 &lt;&lt; 16 | 0x40 gives 0x80010040.
        /// </summary>
        private static uint PROP_TAG(uint propType, uint propId)
        {
            return propId << 16 | propType;
        }

        private int MAPIAllocateBuffer(uint cbSize, out IntPtr lppBuffer)
        {
            return MapiProvider.NativeMAPIAllocateBuffer(cbSize, out lppBuffer);
        }

        public int MAPIInitialize(IntPtr lpMapiInit)
        {
            return MapiProvider.NativeMAPIInitialize(lpMapiInit);
        }

        public void MAPIUninitialize()
        {
            MapiProvider.NativeMAPIUninitialize();
        }

        /// <summary>
        /// The MAPI-allocated SPropValue comes back through ppprop, and the caller frees it with
        /// MAPIFreeBuffer; no HRESULT is returned, so callers test the pointer instead.
        /// </summary>
        public void HrGetOneProp(IntPtr pmp, uint ulPropTag, out IntPtr ppprop)
        {
            MapiProvider.NativeHrGetOneProp(pmp, ulPropTag, out ppprop);
        }

        public void HrSetOneProp(IntPtr pmp, IntPtr pprop)
        {
            MapiProvider.NativeHrSetOneProp(pmp, pprop);
        }

        public void MAPIFreeBuffer(IntPtr lpBuffer)
        {
            MapiProvider.NativeMAPIFreeBuffer(lpBuffer);
        }

        /// <summary>
        /// Wraps the MAPI32.DLL imports. A 32-bit process needs the stdcall-decorated names, where
        /// the suffix counts argument bytes (HrGetOneProp@12 is three 4-byte arguments,
        /// HrSetOneProp@8 two, MAPIFreeBuffer@4 one); a 64-bit process uses the plain names.
        /// MAPIAllocateBuffer, MAPIInitialize and MAPIUninitialize are imported by plain name only.
        /// </summary>
        private class NativeMapiProvider
        {
            /// <summary>
            /// Read once when the type is initialized and used by every dispatching method below.
            /// </summary>
            private static readonly Bitness ProcessBitness = Tallerel.Utils.OperatingSystem.GetProcessBitness();

            [DllImport("MAPI32.DLL", EntryPoint = "MAPIAllocateBuffer", CharSet = CharSet.Ansi)]
            private static extern int MAPIAllocateBuffer(uint cbSize, out IntPtr lppBuffer);

            [DllImport("MAPI32.DLL", EntryPoint = "MAPIInitialize", CharSet = CharSet.Ansi)]
            private static extern int MAPIInitialize(IntPtr lpMapiInit);

            [DllImport("MAPI32.DLL", EntryPoint = "MAPIUninitialize", CharSet = CharSet.Ansi)]
            private static extern void MAPIUninitialize();

            [DllImport("MAPI32.DLL", EntryPoint = "HrGetOneProp@12", CharSet = CharSet.Ansi)]
            private static extern void HrGetOneProp(IntPtr pmp, uint ulPropTag, out IntPtr ppprop);

            [DllImport("MAPI32.DLL", EntryPoint = "HrGetOneProp", CharSet = CharSet.Ansi)]
            private static extern void HrGetOneProp64Bit(IntPtr pmp, uint ulPropTag, out IntPtr ppprop);

            [DllImport("MAPI32.DLL", EntryPoint = "HrSetOneProp@8", CharSet = CharSet.Ansi)]
            private static extern void HrSetOneProp(IntPtr pmp, IntPtr pprop);

            [DllImport("MAPI32.DLL", EntryPoint = "HrSetOneProp", CharSet = CharSet.Ansi)]
            private static extern void HrSetOneProp64Bit(IntPtr pmp, IntPtr pprop);

            [DllImport("MAPI32.DLL", EntryPoint = "MAPIFreeBuffer@4", CharSet = CharSet.Ansi)]
            private static extern void MAPIFreeBuffer(IntPtr lpBuffer);

            [DllImport("MAPI32.DLL", EntryPoint = "MAPIFreeBuffer", CharSet = CharSet.Ansi)]
            private static extern void MAPIFreeBuffer64Bit(IntPtr lpBuffer);

            public int NativeMAPIAllocateBuffer(uint cbSize, out IntPtr lppBuffer)
            {
                return MAPIAllocateBuffer(cbSize, out lppBuffer);
            }

            public int NativeMAPIInitialize(IntPtr lpMapiInit)
            {
                return MAPIInitialize(lpMapiInit);
            }

            public void NativeMAPIUninitialize()
            {
                MAPIUninitialize();
            }

            public void NativeHrGetOneProp(IntPtr pmp, uint ulPropTag, out IntPtr ppprop)
            {
                if (ProcessBitness == Bitness.x32)
                {
                    HrGetOneProp(pmp, ulPropTag, out ppprop);
                    return;
                }
                HrGetOneProp64Bit(pmp, ulPropTag, out ppprop);
            }

            public void NativeHrSetOneProp(IntPtr pmp, IntPtr pprop)
            {
                if (ProcessBitness == Bitness.x32)
                {
                    HrSetOneProp(pmp, pprop);
                    return;
                }
                HrSetOneProp64Bit(pmp, pprop);
            }

            public void NativeMAPIFreeBuffer(IntPtr lpBuffer)
            {
                if (ProcessBitness == Bitness.x32)
                {
                    MAPIFreeBuffer(lpBuffer);
                    return;
                }
                MAPIFreeBuffer64Bit(lpBuffer);
            }
        }

        /// <summary>
        /// COM interop maps these members onto the native vtable in declaration order after
        /// IUnknown, so they must keep this order even though the shown code calls only
        /// GetIDsFromNames.
        /// </summary>
        [ComImport]
        [Guid("00020303-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IMAPIProp
        {
            int GetLastError(int hResult, uint ulFlags, out IntPtr lppMAPIError);
            int SaveChanges(uint ulFlags);
            int GetProps(IntPtr lpPropTagArray, uint ulFlags, out uint lpcValues, out IntPtr lppPropArray);
            int GetPropList(uint ulFlags, out IntPtr lppPropTagArray);
            int OpenProperty(uint ulPropTag, ref Guid lpiid, uint ulInterfaceOptions, uint ulFlags, out IntPtr lppUnk);
            int SetProps(uint cValues, IntPtr lpPropArray, out IntPtr lppProblems);
            int DeleteProps(IntPtr lpPropTagArray, out IntPtr lppProblems);
            int CopyTo(uint ciidExclude, ref Guid rgiidExclude, IntPtr lpExcludeProps, uint ulUIParam, IntPtr lpProgress, ref Guid lpInterface, IntPtr lpDestObj, uint ulFlags, out IntPtr lppProblems);
            int CopyProps(IntPtr lpIncludeProps, uint ulUIParam, IntPtr lpProgress, ref Guid lpInterface, IntPtr lpDestObj, uint ulFlags, out IntPtr lppProblems);
            int GetNamesFromIDs(out IntPtr lppPropTags, ref Guid lpPropSetGuid, uint ulFlags, out uint lpcPropNames, out IntPtr lpppPropNames);
            int GetIDsFromNames(uint cPropNames, ref IntPtr lppPropNames, uint ulFlags, out IntPtr lppPropTags);
        }

        /// <summary>
        /// The field order, version then flags, matches the native MAPIINIT_0 that MAPIInitialize
        /// reads.
        /// </summary>
        private struct MAPIINIT_0
        {
            public uint ulVersion;
            public uint ulFlags;
        }

        /// <summary>
        /// 32-bit form: lID is 4 bytes and follows the GUID pointer and the kind.
        /// </summary>
        private struct MAPINAMEID_lID_32Bit
        {
            public IntPtr lpguid;
            public uint ulKind;
            public int lID;
        }

        /// <summary>
        /// 64-bit form: lID is widened to 8 bytes so Marshal.SizeOf gives the struct size a 64-bit
        /// process expects.
        /// </summary>
        private struct MAPINAMEID_lID_64Bit
        {
            public IntPtr lpguid;
            public uint ulKind;
            public long lID;
        }

        /// <summary>
        /// Mirrors an SPropValue whose value is an SBinary: tag, padding, byte count, then a
        /// pointer into the MAPI buffer.
        /// </summary>
        internal struct SPropBinaryValue
        {
            public uint ulPropTag;
            public uint dwAlignPad;
            public uint cb;
            public IntPtr ptr;
        }

        /// <summary>
        /// Holds the count and only the first tag, which is enough for a one-name lookup.
        /// </summary>
        private struct SPropTagArray
        {
            public uint cValues;
            public uint aulPropTag;
        }

        /// <summary>
        /// The 8-byte Value spans the native value union: a FILETIME for time properties, a string
        /// pointer for string8, an integer for long.
        /// </summary>
        internal struct SPropValue
        {
            public uint ulPropTag;
            public uint dwAlignPad;
            public long Value;
        }
    }
}
