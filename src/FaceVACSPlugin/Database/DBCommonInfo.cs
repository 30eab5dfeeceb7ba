/*
 * Defines the person, group-filter and compressed-image types exchanged with the server channels,
 * and DBClient's own maps of persons and groups. DBClient fills those maps through
 * DBCommandProcessor.Process with GetGroupsCmd and GetPersonsCmd. DBPerson.GetGroups resolves
 * group ids against DBClient's group map, so groups must be loaded before that call can return
 * them. The filter classes form a chain (DBFilter, DBFilterRT, DBFilterARC), where each IsEmpty
 * adds its own criteria to the base check. They raise PropertyChanged on most setters so a bound
 * UI can follow edits. FirebirdConfig only holds default database connection settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Common;
using System.IO;
using Cognitec.FRsdk;
using System.Windows.Media.Imaging;
using static Localization.Strings.FaceRecognitionPlugin;
using FaceVACSPlugin;

namespace FaceVACSPlugin.Database
{
    /// <summary>
    /// Person search criteria carried by GetPersonsCmd. Setters raise PropertyChanged with the
    /// property's name.
    /// </summary>
    [Serializable]
    public class DBFilter : INotifyPropertyChanged
    {
        private string lastName;
        public string LastName
        {
            get { return lastName; }
            set
            {
                lastName = value;
                this.NotifyPropertyChanged("LastName");
            }
        }

        private string firstName;
        public string FirstName
        {
            get { return firstName; }
            set 
            { 
                firstName = value;
                this.NotifyPropertyChanged("FirstName");
            }
        }

        private string patronymic;
        public string Patronymic
        {
            get { return patronymic; }
            set
            {
                patronymic = value;
                this.NotifyPropertyChanged("Patronymic");
            }
        }

        /// <summary>
        /// Unlike the other properties, setting Ids raises no PropertyChanged.
        /// </summary>
        private List<Guid> ids = new List<Guid>();
        public List<Guid> Ids
        {
            get { return ids; }
            set
            {
                ids = value;
            }
        }

        private string additionalInfo;
        public string AdditionalInfo
        {
            get { return additionalInfo; }
            set 
            { 
                additionalInfo = value;
                this.NotifyPropertyChanged("AdditionalInfo");
            }
        }

        public List<Guid> Groups = new List<Guid>();

        /// <summary>
        /// True only when all three name parts and AdditionalInfo are null or empty and Groups has
        /// no items. Ids is not part of this check.
        /// </summary>
        public virtual bool IsEmpty
        {
            get
            {
                return (string.IsNullOrEmpty(this.LastName) && string.IsNullOrEmpty(this.FirstName) && string.IsNullOrEmpty(this.Patronymic)
                    && string.IsNullOrEmpty(this.AdditionalInfo) && Groups.Count==0);
            }
        }

        /// <summary>
        /// Copies nothing and checks the event for null, so it does nothing when no handler is
        /// attached.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Applies NonSerialized to the event's backing field, so subscribers are not serialized
        /// along with the filter.
        /// </summary>
        [field: NonSerialized]
        public  event PropertyChangedEventHandler PropertyChanged;
    }

    

    /// <summary>
    /// Adds channel and identified/not-identified criteria on top of DBFilter.
    /// </summary>
    [Serializable]
    public class DBFilterRT : DBFilter
    {

        private bool isOnlyNotIdentifiedFaces;
        public bool IsOnlyNotIdentifiedFaces
        {
            get { return isOnlyNotIdentifiedFaces; }
            set
            {
                isOnlyNotIdentifiedFaces = value;
                this.NotifyPropertyChanged("IsOnlyNotIdentifiedFaces");
            }
        }

        private bool isOnlyIdentifiedFaces;
        public bool IsOnlyIdentifiedFaces
        {
            get { return isOnlyIdentifiedFaces; }
            set
            {
                isOnlyIdentifiedFaces = value;
                this.NotifyPropertyChanged("IsOnlyIdentifiedFaces");
            }
        }

        public List<Guid> Channels = new List<Guid>();

        public override bool IsEmpty
        {
            get
            {
                // Empty only if the base filter is empty, no channels are selected and both
                // identification flags are false.
                return base.IsEmpty && Channels.Count == 0 && !isOnlyNotIdentifiedFaces && !isOnlyIdentifiedFaces;
            }
        }
    }

    /// <summary>
    /// Adds a time range, which only counts as a criterion when UseTimeFilter is true.
    /// </summary>
    [Serializable]
    public class DBFilterARC : DBFilterRT
    {
        /// <summary>
        /// Both ends of the range default to the construction time, giving a zero-length range
        /// until they are set.
        /// </summary>
        private DateTime startTime = DateTime.Now;
        public DateTime StartTime
        {
            get { return startTime; }
            set
            {
                startTime = value;
                this.NotifyPropertyChanged("StartTime");
            }
        }

        private DateTime endTime = DateTime.Now;
        public DateTime EndTime
        {
            get { return endTime; }
            set
            {
                endTime = value;
                this.NotifyPropertyChanged("EndTime");
            }
        }

        private bool useTimeFilter;
        public bool UseTimeFilter
        {
            get { return useTimeFilter; }
            set 
            { 
                useTimeFilter = value;
                this.NotifyPropertyChanged("UseTimeFilter");
            }
        }

        public override bool IsEmpty
        {
            get
            {
                // StartTime and EndTime do not affect emptiness; only UseTimeFilter does.
                return base.IsEmpty && !useTimeFilter;
            }
        }
    }

    /// <summary>
    /// Client-side maps of persons and groups, loaded from a server channel. Unlike the caches in
    /// DBCommon, none of these members takes a lock.
    /// </summary>
    public static class DBClient
    {
        static Dictionary<Guid, DBPerson> personsMap = new Dictionary<Guid, DBPerson>();
        static Dictionary<Guid, DBGroup> groupsMap = new Dictionary<Guid, DBGroup>();
        /// <summary>
        /// False until PersonsReInitialize stores the server's CanBeExteneded flag from a
        /// successful answer.
        /// </summary>
        static bool personsMapCanBeExtended = false;

        public static bool PersonsMapCanBeExtended
        {
            get
            {
                return personsMapCanBeExtended;
            }
        }

        /// <summary>
        /// On a null or failed result the current map is kept unchanged. On success the map is
        /// cleared and refilled from the result, and a duplicate group Id would make Add throw
        /// after the clear.
        /// </summary>
        public static void GroupsReInitialize()
        {
            DBCommandResult cmdResult = DBCommandProcessor.Process(new GetGroupsCmd());
            if (cmdResult == null || !cmdResult.IsOK) return;
            groupsMap.Clear();
            foreach (DBGroup group in (cmdResult as GetGroupsCmdResult).Groups)
            {
                groupsMap.Add(group.Id, group);
            }
        }

        /// <summary>
        /// Loads one page of persons matching filter and replaces the whole person map with it. As
        /// with groups, a failed call leaves the previous map and flag as they were.
        /// </summary>
        public static void PersonsReInitialize(DBFilter filter, int offset, int count, bool loadPatterns)
        {
            DBCommandResult cmdResult = DBCommandProcessor.Process(new GetPersonsCmd(filter, offset, count, loadPatterns));
            if (cmdResult == null || !cmdResult.IsOK) return;
            personsMap.Clear();
            GetPersonsCmdResult getResult = (cmdResult as GetPersonsCmdResult);
            personsMapCanBeExtended = getResult.CanBeExteneded;
            foreach (DBPerson person in getResult.Persons)
            {                                
                personsMap.Add(person.Id, person);                
            }

        }

        /// <summary>
        /// Adds the person unless its Id is already present, in which case the existing object is
        /// kept.
        /// </summary>
        public static void AddPerson(DBPerson person)
        {
            if (!personsMap.ContainsKey(person.Id))
            {
                personsMap.Add(person.Id, person);
            }
        }

        public static void RemovePerson(Guid Id)
        {
            personsMap.Remove(Id);
        }

        /// <summary>
        /// Returns null for an unknown Id.
        /// </summary>
        public static DBPerson GetPerson(Guid Id)
        {
            DBPerson person;
            personsMap.TryGetValue(Id, out person);
            return person;
        }
        
        public static DBGroup GetGroup(Guid Id)
        {
            DBGroup val;
            groupsMap.TryGetValue(Id, out val);
            return val;
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching the map. Its order follows
        /// the dictionary's enumeration.
        /// </summary>
        public static List<DBPerson> GetPersons()
        {
            List<DBPerson> persons = new List<DBPerson>(personsMap.Values.ToArray());
            return persons;
        }

        public static void AddGroup(DBGroup gr)
        {
            if (!groupsMap.ContainsKey(gr.Id))
            {
                groupsMap.Add(gr.Id, gr);
            }
        }

        /// <summary>
        /// Removes by the group's Id, so any group object with the same Id matches.
        /// </summary>
        public static void RemoveGroup(DBGroup gr)
        {
            groupsMap.Remove(gr.Id);
        }

        public static void RemoveGroup(Guid id)
        {
            groupsMap.Remove(id);
        }

        public static void RemoveGroups()
        {
            groupsMap.Clear();
        }

        /// <summary>
        /// Returns a new list, as GetPersons does.
        /// </summary>
        public static List<DBGroup> GetGroups()
        {
            List<DBGroup> groups = new List<DBGroup>(groupsMap.Values.ToArray());
            return groups;
        }
    }

    /// <summary>
    /// Wraps JPEG-encoded image bytes so a portrait can be serialized and sent as a byte array.
    /// </summary>
    [Serializable]
    public class DB24BitImageCompressed
    {        
        public byte[] Data;

        public DB24BitImageCompressed()
        {
            
        }
        
        public DB24BitImageCompressed(byte[] data)
        {
            this.Data = data;
        }

        /// <summary>
        /// Decodes Data as JPEG and returns its first frame. BitmapCacheOption.None leaves decoding
        /// to happen on demand from byteStream.
        /// </summary>
        public BitmapFrame GetDecompressedImage()
        {
            MemoryStream byteStream = new MemoryStream(Data);
            JpegBitmapDecoder decoder = new JpegBitmapDecoder(byteStream, BitmapCreateOptions.None, BitmapCacheOption.None);

            return decoder.Frames[0];           
        }

        /// <summary>
        /// Encodes a single frame as JPEG at quality 100, the encoder's highest setting, and copies
        /// the stream's bytes into a new instance.
        /// </summary>
        public static DB24BitImageCompressed GetCompressedImage(BitmapFrame bs)
        {
            DB24BitImageCompressed bic = new DB24BitImageCompressed();
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();            
            encoder.QualityLevel = 100;

            MemoryStream stream = new MemoryStream();
            
            encoder.Frames.Add(bs);            
                            
            encoder.Save(stream);

            bic.Data = stream.ToArray();
            
            return bic;
        }
    }

    /// <summary>
    /// A person record. Its identity is its Id Guid, which is new for each instance until it is
    /// overwritten.
    /// </summary>
    [Serializable]
    public class DBPerson
    {
        private Guid id = Guid.NewGuid();
        public Guid Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        private int userId;
        public int UserId
        {
            get { return userId; }
            set
            {
                userId = value;
            }
        }

        /// <summary>
        /// Marked NonSerialized, so a person received from a channel arrives with no portrait.
        /// Portraits are sent separately through GetPortraitsCmd and GetPortraitsResult.
        /// </summary>
        [NonSerialized]
        private DB24BitImageCompressed compressedPortrait = null;

        public DB24BitImageCompressed CompressedPortrait
        {
            get { return compressedPortrait; }
            set { compressedPortrait = value; }
        }

        /// <summary>
        /// FacePatterns is serialized with the person. DBServerCache.UpdatePersonsCache sets it to
        /// null before caching.
        /// </summary>
        private FacePatterns facePatterns = new FacePatterns();
        public FacePatterns FacePatterns
        {
            get { return facePatterns; }
            set
            {
                facePatterns = value;
            }
        }

        /// <summary>
        /// Name parts default to the localized catalog values rather than to empty strings.
        /// </summary>
        private string lastName = Catalog.DefaultLastName;
        public string LastName
        {
            get { return lastName; }
            set 
            { 
                lastName = value;
            }
        }

        private string firstName = Catalog.DefaultFirstName;
        public string FirstName
        {
            get { return firstName; }
            set 
            { 
                firstName = value;
            }
        }

        private string patronymic = Catalog.DeafultPatronymic;
        public string Patronymic
        {
            get { return patronymic; }
            set 
            { 
                patronymic = value;
            }
        }

        private string companyName = string.Empty;
        public string CompanyName
        {
            get { return companyName; }
            set 
            { 
                companyName = value;
            }
        }

        private string job = string.Empty;
        public string Job
        {
            get { return job; }
            set
            {
                job = value;
            }
        }

        private string phone = string.Empty;
        public string Phone
        {
            get { return phone; }
            set
            {
                phone = value;
            }
        }

        private List<Guid> groups = new List<Guid>();
        public List<Guid> GroupsIds
        {
            get { return groups; }
            set 
            { 
                groups = value;
            }
        }

        /// <summary>
        /// Resolves GroupsIds against DBClient's group map and skips ids that map does not hold.
        /// The result depends on GroupsReInitialize or AddGroup having been called first.
        /// </summary>
        public List<DBGroup> GetGroups()
        {
            List<DBGroup> list = new List<DBGroup>();
            foreach (Guid groupId in groups)
            {
                DBGroup gr = DBClient.GetGroup(groupId);
                if (gr != null) list.Add(gr);
            }
            return list;
        }
        
        private string additionalInfo = string.Empty;
        public string AdditionalInfo
        {
            get { return additionalInfo; }
            set 
            { 
                additionalInfo = value;
            }
        }

        /// <summary>
        /// IndexBytes and Index are NonSerialized as well, so they are null on any deserialized
        /// copy.
        /// </summary>
        [NonSerialized]
        private byte[] indexBytes = null;
        public byte[] IndexBytes
        {
            get { return indexBytes; }
            set { indexBytes = value; }
        }

        [NonSerialized]
        private FIR index = null;
        public FIR Index
        {
            get { return index; }
            set { index = value; }
        }

        /// <summary>
        /// Two persons are equal when their Ids match. Any other object falls back to reference
        /// equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is DBPerson)
            {
                return this.id == (obj as DBPerson).id;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Returns 0 for every instance, which keeps it consistent with Equals, since persons with
        /// equal Ids get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
    }
    
    // настройки который писались раньше в файлик в папке плагина.
    public class FirebirdConfig
    {
        public bool IsEmbedded = true;
        public bool IsLocalDatabaseStorage = true;
        public string DataBaseName = ".\\database\\FRDatabase.fdb";
        public string Ip = "127.0.0.1";
        public int Port = 3050;
        public string User = "SYSDBA";
        public string Password = "masterkey";
        public string DatabaseStoragePath = "c:\\";
        /// <summary>
        /// Both values are in seconds.
        /// </summary>
        public int ConnectionTimeoutSeconds = 60;
        public int ConnectionLifeTimeSeconds = 60;
    }
}
