/*
 * Keeps an in-memory list of live objects read from XML, whether from a file, a string or another
 * repository, writes it back to a file, and exposes filtered views and counts. Every load path
 * hands the deserialized list to ValidateAndMergeLiveObjects, which verifies each incoming object
 * and carries the Read, Deleted and Saved flags over from matching existing entries. File loads go
 * through GetFileStream, which retries locked files, and then through the static Serializer shared
 * by all instances. A failed load raises the Exception event and empties the repository. Save
 * records a timestamp that IsFileNewer compares with the file's write time.
 */
using Sage.DALRONO.InProductMessaging.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Sage.DALRONO.InProductMessaging.Core.Objects
{
    /// <summary>
    /// This classs manages the update/delete etc to Live Object Feeds 
    /// </summary>
    [Guid("84A52D54-7A3A-4E8F-82B1-02F2C80E126E")]
    [ComVisible(true)]

    public class LiveObjectRepository : ILiveObjectRepository
    {
        /// <summary>
        /// Current contents. Clear and failed loads replace this list with a new one, while merges
        /// clear and refill it in place.
        /// </summary>
        private LiveObjectList _objects;

        /// <summary>
        /// This stays at MinValue until the first successful Save, and loading never sets it. Until
        /// then IsFileNewer reports true for any file whose write time can be read.
        /// </summary>
        private DateTime _lastSaved = DateTime.MinValue;
        
        public delegate void OnSignatureError(LiveObject lo);
        /// <summary>
        /// Raised once for each object that fails verification, whether or not signature errors are
        /// being ignored.
        /// </summary>
        public event OnSignatureError SignatureError;

        public delegate void OnException(Exception ex);
        /// <summary>
        /// Handlers run synchronously inside the catch blocks, before a failed load empties the
        /// list.
        /// </summary>
        public event OnException Exception;

        /// <summary>
        /// Constructor
        /// </summary>
        public LiveObjectRepository(string fileName)
        {
            // Used by the parameterless Load and Save, and by IsFileNewer.
            _fileName = fileName;
            _objects = new LiveObjectList();
            // Set so that ValidLiveObjects never passes null to MessageTypeMap.Load.
            IgnoreMessageTypes = string.Empty;
        }

        /// <summary>
        /// Passed to the list's Filter by ValidLiveObjects. The constructor does not set it, so it
        /// stays null until a caller assigns it.
        /// </summary>
        public IInProductMessagingInterop Parameters { get; set; }
        public String IgnoreMessageTypes { get; set; }

        public void Initialise()
        {
        }

        /// <summary>
        /// Loads the repository entries from Repository file.
        /// This method can be called to expire old entries and 
        /// load new entires.
        /// </summary> 
        public void Load(string filePath, bool bIgnoreSignatureErrors = false)
        {
            // Any failure, such as a missing file, a lock that outlasts the retries or malformed
            // XML, discards all existing entries and their flags, not just the incoming ones.
            try
            {
                Logging.Log("Loading Repository from {0}", filePath);
                LiveObjectList otherObjs = DeserializeFile(filePath);
                ValidateAndMergeLiveObjects(otherObjs, bIgnoreSignatureErrors);
            }
            catch (Exception ex)
            {
                if (Exception != null)
                    Exception(ex);
                _objects = new LiveObjectList();
            }
        }

        /// <summary>
        /// Loads the repository from file.
        /// </summary>
        public void Load(bool bIgnoreSignatureErrors = false)
        {
            Load(_fileName, bIgnoreSignatureErrors);
        }

        /// <summary>
        /// Clear the repository.
        /// </summary>
        public void Clear()
        {
            _objects = new LiveObjectList();
        }

        /// <summary>
        /// Loads feed from a string
        /// </summary>
        public void LoadXMLFeedString(String feedXML, bool bIgnoreSignatureErrors = false)
        {

            try
            {
                Logging.Log("Loading Repository from string");
                LiveObjectList otherObjs = DeserializeString(feedXML);
                // A null or empty string deserializes to null, so the existing contents are left
                // unchanged.
                if (otherObjs != null)
                    ValidateAndMergeLiveObjects(otherObjs, bIgnoreSignatureErrors);
            }
            catch (Exception ex)
            {
                if (Exception != null)
                    Exception(ex);
                _objects = new LiveObjectList();
            }
        }

        public void LoadRepository(LiveObjectRepository other, bool bIgnoreSignatureErrors = false)
        {

            try
            {
                Logging.Log("Loading repository from repository");
                // This reads the other instance's private list directly. A null argument throws
                // inside the try block, so it ends in the event and an empty repository.
                ValidateAndMergeLiveObjects(other._objects, bIgnoreSignatureErrors);
            }
            catch (Exception ex)
            {
                if (Exception != null)
                    Exception(ex);
                _objects = new LiveObjectList();
            }
        }

        /// <summary>
        /// Saves the repository to the specified filename 
        /// </summary>
        /// <param name="fileName">The name of the file to store the data in.</param> 
        public bool Save(String fileName)
        {
            try
            {
                Logging.Log("Save Repository {0}", fileName);
                // FileMode.Create truncates any existing file. FileShare.None makes concurrent
                // readers get an IOException, which GetFileStream answers by retrying.
                using (FileStream fs = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    Serializer.Serialize(fs, _objects);
                }

                // Set only after the stream is closed, using local time to match
                // File.GetLastWriteTime. Straight after a successful save, IsFileNewer therefore
                // normally returns false.
                _lastSaved = DateTime.Now;
                return true;
            }
            catch (Exception ex)
            {
                if (Exception != null)
                    Exception(ex);
            }
            return false;
        }

        /// <summary>
        /// Saves the repository to the original filename
        /// </summary>
        public bool Save()
        {
            return Save(_fileName);
        }

        public bool IsFileNewer()
        {
            if(!string.IsNullOrEmpty(_fileName))
            {
                try
                {
                    // Any exception while reading the write time is swallowed and reported as not
                    // newer.
                    return _lastSaved < File.GetLastWriteTime(_fileName);
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Constructs an object from XML that is read from a Stream. 
        /// </summary> 
        protected LiveObjectList DeserializeStream(Stream stream)
        {
            // XmlSerializer reports malformed or unexpected XML as an exception, which reaches the
            // catch blocks of the public load methods.
            return (LiveObjectList)Serializer.Deserialize(stream);
        }

        /// <summary>
        /// Constructs an object from XML that is read from a String 
        /// </summary> 
        protected LiveObjectList DeserializeString(String feedXML)
        {
            if (string.IsNullOrEmpty(feedXML) == true)
                return null;

            // The string is encoded as UTF-8 bytes before it is parsed.
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(feedXML)))
            {
                return DeserializeStream(ms);
            }
        }

        /// <summary>
        /// Windows likes to lock files when they are being updated.
        /// System.IO.File.OpenRead() sometimes throws an exception so we'll
        /// wait and retry.
        /// See: http://www.microsoft.com/resources/documentation/windows/xp/all/proddocs/en-us/file_locking.mspx?mfr=true
        /// </summary>
        private FileStream GetFileStream(string filePath)
        {
            // Trace: the loop tests 5, 4, 3, 2 and 1, so there are five attempts. The first four
            // IOExceptions each wait one second, and the fifth fails the filter and propagates to
            // the caller.
            int iRetry = 5;

            while (iRetry-- > 0)
            {
                try
                {
                    return File.OpenRead(filePath);
                }
                catch (System.UnauthorizedAccessException)
                {
                    // Access errors are rethrown at once, because retrying would not help.
                    throw;
                }
                catch (System.IO.FileNotFoundException)
                {
                    // FileNotFoundException derives from IOException, so it must be caught before
                    // the filtered clause below; otherwise a missing file would be retried. Other
                    // IOException subtypes, such as a missing directory, are still retried.
                    throw;
                }
                catch (System.IO.IOException) when (iRetry > 0)
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }
            return null;
        }

        /// <summary>
        /// Constructs an object from XML that is read from a File 
        /// </summary> 
        protected LiveObjectList DeserializeFile(String filePath)
        {
            using (FileStream fs = this.GetFileStream(filePath))
            {
                return DeserializeStream(fs);
            }
        }

        /// <summary>
        /// Validate the loaded objects ang add them 
        /// to the list of objects 
        /// </summary>
        protected void ValidateAndMergeLiveObjects(LiveObjectList objs, bool bIgnoreSignatureErrors)
        {
            // Existing objects keyed by ID. Matched entries are removed as the feed is processed,
            // so what remains are the objects the incoming list no longer contains. Duplicate IDs
            // among the existing objects make Add throw, and the calling load then empties the
            // repository.
            Dictionary<Guid, LiveObject> newMessageArea = new Dictionary<Guid, LiveObject>();

            foreach (LiveObject lo in _objects.Objects)
            {
                newMessageArea.Add(lo.ID, lo);
            }
            // Cleared in place so the list can be rebuilt from the incoming objects plus any saved
            // leftovers.
            _objects.Objects.Clear();          
            
            LiveObjectValidation lov = new LiveObjectValidation();
            foreach (LiveObject lo in objs.Objects)
            {
                if (lov.Verify(lo))
                {
                    // The stored object comes from Clone rather than from the source list. The
                    // feed supplies the content and the previous entry supplies the user flags.
                    // Example: if A was marked Read locally and the feed resends A, the new A has
                    // Read set to true.
                    LiveObject newObj = (LiveObject)lo.Clone();
                    if (newMessageArea.ContainsKey(lo.ID))
                    {
                        newObj.Read = newMessageArea[lo.ID].Read;
                        newObj.Deleted = newMessageArea[lo.ID].Deleted;
                        newObj.Saved = newMessageArea[lo.ID].Saved;
                        newMessageArea.Remove(lo.ID);
                    }
                    _objects.Objects.Add(newObj);
                    Logging.Log("Loaded object {0}", lo.ID);
                }
                else
                {
                    // The event fires before the ignore flag decides whether the object is kept.
                    if (SignatureError != null)
                        SignatureError(lo);
                    // When errors are ignored, an unverified object is merged exactly like a
                    // verified one.
                    if (bIgnoreSignatureErrors)
                    {
                        LiveObject newObj = (LiveObject)lo.Clone();
                        if (newMessageArea.ContainsKey(lo.ID))
                        {
                            newObj.Read = newMessageArea[lo.ID].Read;
                            newObj.Deleted = newMessageArea[lo.ID].Deleted;
                            newObj.Saved = newMessageArea[lo.ID].Saved;
                            newMessageArea.Remove(lo.ID);
                        }
                        _objects.Objects.Add(newObj);
                    }
                    else
                    {
                        Logging.Log("Signature error on {0}", lo.ID);
                    }
                }
            }

            // Leftovers survive only if Saved. Example: existing {A saved, B unsaved} merged with
            // feed {C} gives {C, A}.
            foreach (var lo in newMessageArea.Values)
            {
                if (lo.Saved)
                {
                    _objects.Objects.Add(lo);
                }
            }
        }

        /// <summary>
        /// The serializer of the list with its filter types, made once: one made with extra types is not cached.
        /// </summary>
        protected XmlSerializer Serializer
        {
            get
            {
                // The serializer is built once per process, so FilterTypes is read only on this
                // first call.
                if (_serializer == null)
                    _serializer = new XmlSerializer(typeof(LiveObjectList), FilterTypes);
                return _serializer;
            }
        }

        private static XmlSerializer _serializer;

        /// <summary>
        /// Filters to be allowed in the serialization tree.
        /// Filters can be specified within the Message elements
        /// </summary>
        protected Type[] FilterTypes
        {
            get
            {
                // Lists the filter subclasses that may appear inside messages. XmlSerializer
                // rejects derived types it was not given.
                Type[] types = new Type[11];
                types[0] = typeof(Filters.Filter);
                types[1] = typeof(Filters.AndFilter);
                types[2] = typeof(Filters.DateFilter);
                types[3] = typeof(Filters.GroupFilter);
                types[4] = typeof(Filters.NotFilter);
                types[5] = typeof(Filters.NumericFilter);
                types[6] = typeof(Filters.OrFilter);
		        types[7] = typeof(Filters.ParameterFilter);
                types[8] = typeof(Filters.VersionFilter);
                types[9] = typeof(Filters.CurrentDateFilter);
                types[10] = typeof(Filters.BooleanFilter);
                return types;
            }
        }

        private string _fileName;


        public void Add(LiveObject lo)
        {
            // Bypasses verification and flag merging, and does not check IDs. A duplicate ID added
            // here makes the next merge throw.
            _objects.Objects.Add(lo);
        }

        public IEnumerable<LiveObject> AllLiveObjects { get {
            // Returns the live collection, unfiltered, including deleted entries.
            return _objects.Objects;
        } }

        public IEnumerable<LiveObject> ValidLiveObjects
        {
            get
            {
                // A new map is loaded and the list is filtered again on every access.
                var mtm = new MessageTypeMap();
                mtm.Load(this.IgnoreMessageTypes);
                return _objects.Filter(Parameters, mtm);
            }
        }

        /// <summary>
        /// Counts only valid, non-deleted objects. Example: if the valid objects are {A read, B
        /// unread, C deleted and unread}, the result is messageCount 2 and unReadCount 1.
        /// </summary>
        public void GetCounts(out int messageCount, out int unReadCount)
        {
            messageCount = 0;
            unReadCount = 0;
            foreach (var obj in this.ValidLiveObjects)
            {
                if (!obj.Deleted)
                {
                    messageCount += 1;
                    if (!obj.Read)
                    {
                        unReadCount += 1;
                    }

                }
            }
        }
    }
}
