/*
 * Wraps a native clustering library to detect whether the machine is a failover cluster node, find
 * the cluster groups that own disks, register a service as a resource in a group and bring that
 * group online. Managed strings go to the library as UTF-8 null-terminated buffers built by
 * MarshalInString. Native results come back through pointer-sized out buffers; MarshalOutString
 * reads them and core_DeleteArray releases them. The constructor runs detection and group
 * enumeration once, filling the ClusterGroup list that the public lookup and Verify methods
 * search.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Text;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
namespace Licensing.Common
{
    public class FailoverCluster
    {
        #region imports
        //native cluster helper functions; strings are passed as null-terminated byte buffers,
        //see MarshalOutString and MarshalInString


        // declare function's signature to check clustering environment
        [DllImport("LibClusterDll.dll", 
            EntryPoint="_fnLibCluster_IsCluster", 
            CharSet=CharSet.Ansi, 
            ExactSpelling=false, 
            CallingConvention=CallingConvention.StdCall)]
        private static extern int core_IsCluster();

        /// <summary>
        /// Releases memory that the native library allocated and handed back, such as error
        /// messages and the packed group and drive lists; those pointers are not freed with
        /// Marshal.FreeHGlobal because this class did not allocate them.
        /// </summary>
        [DllImport("LibClusterDll.dll",
            EntryPoint = "_fnLibCluster_DeleteArray",
            CharSet = CharSet.Ansi,
            ExactSpelling = false,
            CallingConvention = CallingConvention.StdCall)]
        private static extern void core_DeleteArray(IntPtr x);

        /// <summary>
        /// Each argument points to storage the caller allocates: two pointer slots for the packed
        /// group and drive strings, an int slot for the item count, and a pointer slot for the
        /// error message read on failure.
        /// </summary>
        [DllImport("LibClusterDll.dll",
            EntryPoint = "_fnLibCluster_GetSuitableGroups",
            CharSet = CharSet.Ansi,
            ExactSpelling = false,
            CallingConvention = CallingConvention.StdCall)]
        private static extern int core_GetSuitableGroups(IntPtr bufferGroups, IntPtr bufferDrives, IntPtr bufferCount, IntPtr bufferErrorMessage);

        /// <summary>
        /// The registry checkpoints argument receives a double-null-terminated list built by
        /// MarshalInString(string[]), or IntPtr.Zero when the array is null.
        /// </summary>
        [DllImport("LibClusterDll.dll",
            EntryPoint = "_fnLibCluster_RegisterService",
            CharSet = CharSet.Ansi,
            ExactSpelling = false,
            CallingConvention = CallingConvention.StdCall)]
        private static extern int core_RegisterService(IntPtr bufferGroup, IntPtr bufferResource, IntPtr bufferService, IntPtr bufferStartupParameters, IntPtr bufferRegistryCheckpoints, IntPtr bufferErrorMessage);

        [DllImport("LibClusterDll.dll",
            EntryPoint = "_fnLibCluster_OnlineGroup",
            CharSet = CharSet.Ansi,
            ExactSpelling = false,
            CallingConvention = CallingConvention.StdCall)]
        private static extern int core_OnlineGroup(IntPtr bufferGroup, IntPtr bufferErrorMessage);
         
        #endregion

        #region string marshalling
        //use these functions to marshal strings

        //Marshal a null-terminated native string to a .NET string
        private string MarshalOutString(IntPtr ptr, ref int bytesRead)
        {
            // Counts bytes up to and including the terminator, so a caller walking a packed list
            // knows how far to step to the next string; for "ab\0" the count ends at 3.
            bytesRead = 0;
            while (Marshal.ReadByte(ptr, bytesRead) != 0)
            {
                ++bytesRead;
            }
            ++bytesRead;

            // The terminator is left out of the decoded bytes, so the array holds bytesRead - 1
            // bytes, 2 in that example.
            byte[] bytesToRead = new byte[bytesRead - 1];
            for (int i = 0; i < (bytesRead - 1); i++)
            {
                bytesToRead[i] = Marshal.ReadByte(ptr, i);
            }
            string str = null;
            try
            {
                str = (new UTF8Encoding()).GetString(bytesToRead);
            }
            catch 
            {
                str = "";
            }
            return str;
        }

        private string MarshalOutString(IntPtr ptr)
        {
            int bytesRead = 0;
            return (MarshalOutString(ptr, ref bytesRead));
        }

        //Marshal string from .NET to a null-terminated native buffer.
        //bytesWritten = encoded length + 1. Pass IntPtr.Zero to only get bytesWritten,
        //then allocate that many bytes and call again with the pointer.

        //If str is null or empty just store '\0' in the first byte and  set the bytesWritten to 1. 
        private void MarshalInString(IntPtr ptr, int offset, string str, ref int bytesWritten)
        {
            // Null or empty input still counts one byte for the terminator, so the sizing pass and
            // the writing pass report the same length.
            bytesWritten = 1;
            if (string.IsNullOrEmpty(str))
            {
                // When ptr is IntPtr.Zero the call only reports the size and writes nothing.
                if (ptr != IntPtr.Zero)
                {
                    Marshal.WriteByte(ptr, offset, 0); // null termination
                }
                return;
            }

            byte[] marshaledStr = null;
            try
            {
                marshaledStr = (new UTF8Encoding()).GetBytes(str);
            }
            catch 
            {
                marshaledStr = null ;
            }
            if (marshaledStr == null)
            {
                return;  
            }

            // The count is the UTF-8 byte length plus the terminator, not the character count; "é"
            // needs 2 + 1 = 3 bytes.
            bytesWritten = marshaledStr.Length + 1;
            if (ptr != IntPtr.Zero)
            {
                for (int i = 0; i < (bytesWritten - 1); i++)
                {
                    Marshal.WriteByte(ptr, offset + i, marshaledStr[i]);
                }
                Marshal.WriteByte(ptr, offset + (bytesWritten - 1), 0);	// null termination
            }
        }

        /// <summary>
        /// Two passes: the first call with IntPtr.Zero gets the size, then a buffer of that size is
        /// allocated and filled. The caller owns the returned block and must release it with
        /// Marshal.FreeHGlobal.
        /// </summary>
        private IntPtr MarshalInString(string str)
        {
            int bytesWritten = 0;
            MarshalInString(IntPtr.Zero, 0, str, ref bytesWritten);
            IntPtr ptr = Marshal.AllocHGlobal(bytesWritten);
            MarshalInString(ptr, 0, str, ref bytesWritten);
            return (ptr);
        }

        /// <summary>
        /// Packs the strings back to back, each null-terminated, then adds one empty string as an
        /// end marker; {"a","bc"} needs 2 + 3 + 1 = 6 bytes laid out as a\0bc\0\0. An empty array
        /// yields a single zero byte, while a null array yields IntPtr.Zero.
        /// </summary>
        private IntPtr MarshalInString(string[] strArray)
        {
            if (strArray == null)
            {
                return (IntPtr.Zero);
            }

            int bytesWritten = 0;
            int n = 0;
            int len = 0;
            int offset = 0;

            // get the lenght in total sum
            for (n = 0; n < strArray.Length; n++)
            {
                len = 0;
                MarshalInString(IntPtr.Zero, 0, strArray[n], ref len);
                bytesWritten += len;
            }
            len = 0;
            // The trailing empty string adds the final zero byte that ends the list, and it must
            // be counted here so the allocation covers it.
            MarshalInString(IntPtr.Zero, 0, "", ref len);
            bytesWritten += len;

            IntPtr ptr = Marshal.AllocHGlobal(bytesWritten);

            offset = 0;
            for (n = 0; n < strArray.Length; n++)
            {
                len = 0;
                MarshalInString(ptr, offset, strArray[n], ref len);
                // Advancing by each string's length including its terminator places the next
                // string directly after the previous null.
                offset += len;
            }
            len = 0;
            MarshalInString(ptr, offset, "", ref len);
            offset += len;

            return (ptr);
        }
        #endregion

        private int CoreIsCluster()
        {
            return core_IsCluster();
        }

        /// <summary>
        /// All outputs are reset first, so on a nonzero result groups and drives stay null and only
        /// errorMessage is filled.
        /// </summary>
        private int GetSuitableGroups(ref string[] groups, ref string[] drives, ref string errorMessage)
        {
            groups = null;
            drives = null;
            errorMessage = null;

            // handle mashalling
            int pointerSize = Marshal.SizeOf(typeof(IntPtr));
            // The count slot is sized for an int because it is read back with ReadInt32.
            int sintSize = Marshal.SizeOf(typeof(int));
            IntPtr bufferGroups = Marshal.AllocHGlobal(pointerSize);
            IntPtr bufferDrives = Marshal.AllocHGlobal(pointerSize);
            IntPtr bufferCount = Marshal.AllocHGlobal(sintSize);
            IntPtr bufferErrorMessage = Marshal.AllocHGlobal(pointerSize);

            // call dll function
            int res = core_GetSuitableGroups(bufferGroups, bufferDrives, bufferCount, bufferErrorMessage);

            //unmarshall outputs; on success the groups and their drives are returned in
            //the string arrays groups and drives.
            if (res != 0)
                {
                // unmarshal stuff
                IntPtr pErrorMessage = Marshal.ReadIntPtr(bufferErrorMessage);
                // The message is copied into a managed string before core_DeleteArray frees the
                // native copy.
                errorMessage = MarshalOutString(pErrorMessage);
                // free memory
                core_DeleteArray(pErrorMessage);
            }
            else
            {
                // unmarshal stuff
                IntPtr ptrGroups = Marshal.ReadIntPtr(bufferGroups);
                IntPtr ptrDrives = Marshal.ReadIntPtr(bufferDrives);
                // groups and drives are parallel arrays: drives[i] is the drive owned by
                // groups[i].
                int itemCount = Marshal.ReadInt32(bufferCount);
                groups = new string[itemCount];
                drives = new string[itemCount];
                int readGroupsBytes = 0, readDrivesBytes = 0;
                for (int i = 0; i < itemCount; ++i)
                {
                    int readBytes = 0;
                    // Each list is a run of null-terminated strings, so the next one starts after
                    // the bytes consumed so far; with groups "G1\0G2\0", the second read starts 3
                    // bytes in.
                    IntPtr ptrCurrentGroup = new IntPtr(ptrGroups.ToInt64() + readGroupsBytes);
                    groups[i] = MarshalOutString(ptrCurrentGroup, ref readBytes);
                    readGroupsBytes += readBytes;
                    readBytes = 0;
                    IntPtr ptrCurrentDrive = new IntPtr(ptrDrives.ToInt64() + readDrivesBytes);
                    drives[i] = MarshalOutString(ptrCurrentDrive, ref readBytes);
                    readDrivesBytes += readBytes;
                }

                // free memory
                core_DeleteArray(ptrGroups);
                core_DeleteArray(ptrDrives);
            }

            // unallocate stuff
            Marshal.FreeHGlobal(bufferGroups);
            Marshal.FreeHGlobal(bufferDrives);
            Marshal.FreeHGlobal(bufferCount);
            Marshal.FreeHGlobal(bufferErrorMessage);

            return res;
        }
        
        //this is our register service method it does nothing more than calling core_registerService function
        private int RegisterService(string group, string resource, string service, string startupParameters, string[] registryCheckpoints, ref string errorMessage)
        {
            errorMessage = null;

            // marshal things

            IntPtr ptrGroup = MarshalInString(group);
            IntPtr ptrResource = MarshalInString(resource);
            IntPtr ptrService = MarshalInString(service);
            IntPtr ptrStartupParameters = MarshalInString(startupParameters);
            IntPtr ptrRegistryCheckpoints = MarshalInString(registryCheckpoints);
            // Only a pointer-sized slot is allocated for the error message; on failure the pointer
            // stored there is read and passed to core_DeleteArray.
            IntPtr ptrErrorMessage = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));


            int res = core_RegisterService(ptrGroup, ptrResource, ptrService, ptrStartupParameters, ptrRegistryCheckpoints, ptrErrorMessage);

            // unmarshal
            if (res != 0)
            {
                // The error slot is read only when the call fails.
                IntPtr ptrOutErrorMessage = Marshal.ReadIntPtr(ptrErrorMessage);
                errorMessage = MarshalOutString(ptrOutErrorMessage);
                core_DeleteArray(ptrOutErrorMessage);
            }

            // free memory
            Marshal.FreeHGlobal(ptrGroup);
            Marshal.FreeHGlobal(ptrResource);
            Marshal.FreeHGlobal(ptrService);
            Marshal.FreeHGlobal(ptrStartupParameters);
            Marshal.FreeHGlobal(ptrRegistryCheckpoints);
            Marshal.FreeHGlobal(ptrErrorMessage);

            return (res);
        }
        //we call this method to bring the group we created online
        private int OnlineGroup(string group, ref string errorMessage)
        {
            errorMessage = null;

            // marshal things
            IntPtr ptrGroup = MarshalInString(group);
            IntPtr ptrErrorMessage = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));


            int res = core_OnlineGroup(ptrGroup, ptrErrorMessage);

            // unmarshal
            if (res != 0)
            {
                // As in RegisterService, the native message is copied before it is released.
                IntPtr ptrOutErrorMessage = Marshal.ReadIntPtr(ptrErrorMessage);
                errorMessage = MarshalOutString(ptrOutErrorMessage);
                core_DeleteArray(ptrOutErrorMessage);
            }

            // free memory
            Marshal.FreeHGlobal(ptrGroup);
            Marshal.FreeHGlobal(ptrErrorMessage);

            return (res);
        }

        /// <summary>
        /// Taken from the first enumerated group's drive; stays empty when there is no cluster or
        /// no group was found.
        /// </summary>
        private string _sharedDrive=string.Empty;
        private string _quorumDrive=string.Empty;
		/// <summary>
		/// Stays false if detection throws, because Init catches the exception.
		/// </summary>
		private bool _isCluster;
        private List<ClusterGroup> _clusterGroups;
        /// <summary>
        /// Gives callers a read-only view of _clusterGroups; it is built before Init runs, so
        /// ClusterGroups is never null.
        /// </summary>
        private ReadOnlyCollection<ClusterGroup> _readOnlyClusterGroupList;
        /// <summary>
        /// Keeps the enum's default value unless enumeration finds at least one group.
        /// </summary>
        private ClusterType _currentClusterType;

        public FailoverCluster()
        {
            _clusterGroups = new List<ClusterGroup>();
            _readOnlyClusterGroupList = new ReadOnlyCollection<ClusterGroup>(_clusterGroups);    
            // Detection runs during construction, and Init swallows its exceptions, so a new
            // instance may report not a cluster with an empty group list.
            Init();
        }

        private void Init()
        {
            Log.TraceEntryExit("Entry");
            try
            {
                // Only a native result of exactly 1 counts as a cluster; groups are enumerated
                // only in that case.
                _isCluster = CoreIsCluster() == 1;
                if (IsCluster)
                {
                    EnumerateGroups();
                }
            }
            catch (Exception e)
            {
                // Any exception, including a failure to load the native DLL, is logged and
                // swallowed so construction still completes.
                Log.TraceInfo(e.Message);
            }
        }
        
        private int EnumerateGroups()
        {
            Log.TraceEntryExit("Entry");
            string[] groups = null;
            string[] drives = null;
            string errorMsg = null;
            
            int res = GetSuitableGroups(ref groups, ref drives, ref errorMsg);

            if (res == 0)
            {
                int count = groups.Length;
                for (int i = 0; i < count; ++i)
                {
                    // A backslash is appended to each drive, so "E:" is stored as "E:\"; drive
                    // lookups must use that form.
                    var clusterGroup = new ClusterGroup { Name = groups[i], Drive = drives[i] + "\\"};
                       
                    Log.TraceInfo("Group Name: {0} Drive : {1}", groups[i], drives[i]);
                    _clusterGroups.Add(clusterGroup);
                }

                // If the call succeeds but returns no groups, SharedDrive and ClusterType keep
                // their defaults.
                if (_clusterGroups.Count != 0)
                {
                    _readOnlyClusterGroupList = new ReadOnlyCollection<ClusterGroup>(_clusterGroups);
                    _sharedDrive = _readOnlyClusterGroupList[0].Drive;

                    Log.TraceInfo("Group Name: {0}", _sharedDrive);
                    _currentClusterType = ClusterType.DiskOnly;
                }
            }
            else
            {
                // On failure nothing is added to the list; the native error text is only logged.
                Log.TraceError("Failed to get suitable groups {0}", errorMsg);
            }

            return (res);
        }


        public bool IsCluster
        {
            get
            {
                return _isCluster;
            }
        }

        public ClusterType ClusterType
        {
            get { return (_currentClusterType); }
        }

        public ReadOnlyCollection<ClusterGroup> ClusterGroups
        {
            get
            {
                return _readOnlyClusterGroupList;
            }
        }

        public string SharedDrive
        {
            get
            {
                return _sharedDrive;
            }
        }

        public string QuorumDrive
        {
            get
            {
                return _quorumDrive;
            }
        }

        public bool IsSharedDrive(string drive)
        {
            // The comparison is exact and case-sensitive, unlike Verify, so "e:\" does not match a
            // stored "E:\".
            var result = _readOnlyClusterGroupList.FirstOrDefault(x => x.Drive == drive);
            if (result != null)
            {
                return true;
            }
            return false;
        }

        public ClusterGroup GetAssociatedGroup(string drive)
        {
            return _readOnlyClusterGroupList.FirstOrDefault(x => x.Drive == drive);
        }

        public ClusterGroup GetAssociatedGroupFromGroupName(string groupName)
        {
            return _readOnlyClusterGroupList.FirstOrDefault(x => x.Name == groupName);
        }

        public string GetAssociatedGroupName(string drive)
        {
            // The drive must belong to a listed group; when none matches, GetAssociatedGroup
            // returns null and reading Name throws a NullReferenceException.
            return GetAssociatedGroup(drive).Name;
        }

        // For legacy cluster configuration this function need to be called to add the default
        // group to the list.
        public void AddLegacyClusterGroup()
        {
            // The added group has an empty drive, so drive lookups match it only when passed an
            // empty string.
            _clusterGroups.Add(new ClusterGroup { Name = "Cluster Group", Drive = string.Empty });
            _readOnlyClusterGroupList = new ReadOnlyCollection<ClusterGroup>(_clusterGroups);    
        }

        public OperationResult Verify(string drive, string groupName)
        {
            // Drive case is ignored but the group name must match exactly, and both must hold on
            // the same entry.
            var item = _readOnlyClusterGroupList.FirstOrDefault(x=> string.Compare( x.Drive, drive, true) == 0 && x.Name == groupName);
            if (item == null)
            {
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.InvalidClustergroup);
                return OperationResult.InvalidClustergroup;
            }

            return OperationResult.Success;
        }

        public OperationResult Verify(string drive, ClusterGroup group)
        {
            // This overload checks only the given group's drive, ignoring case; it does not check
            // that the group is in ClusterGroups.
            if (group == null)            
            {
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.InvalidClustergroup);
                return OperationResult.InvalidClustergroup;
            }
            if (string.Compare(group.Drive, drive, true) != 0)
            {
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.InvalidClustergroup);
                return OperationResult.InvalidClustergroup;
            }
            return OperationResult.Success;
        }
        
        public OperationResult RegisterService(string serviceName, string groupName)
        {
            string errorMessage = null;

            Log.TraceInfo("Registering Service {0} to group {1}", serviceName, groupName);

            // serviceName is used as both the resource name and the service name, with no startup
            // parameters and no registry checkpoints.
            if (RegisterService(groupName, serviceName, serviceName, "", null, ref errorMessage) == 0)
            {
                return OperationResult.Success;
            }
            Log.TraceError("Error {0}", errorMessage);
            // The failure is recorded in the shared result handler as well as returned.
            InstallationEnvironment.ResultHandler.SetResult(OperationResult.ClusterConfigurationFailure);
            return OperationResult.ClusterConfigurationFailure;
        }

        public OperationResult BringGroupOnline(string groupName)
        {
            string errorMessage = string.Empty;

            Log.TraceInfo("Trying to bring group '{0}' online", groupName);
            
            // A nonzero native result becomes ClusterConfigurationFailure, and the native error
            // text is logged.
            if (OnlineGroup(groupName, ref errorMessage) == 0)
            {
                return OperationResult.Success;
            }
            Log.TraceError("Error {0}", errorMessage);
            InstallationEnvironment.ResultHandler.SetResult(OperationResult.ClusterConfigurationFailure);
            return OperationResult.ClusterConfigurationFailure;
        }
    }
}
