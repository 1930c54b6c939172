/*
 * Entity types carried inside messages: CommCell, client and user identities, and name-value
 * pairs.
 */
namespace CvEntitiesMsg
{
    public enum EntityType
    {
        COMMCELL = 1
    }

    public class CommCellEntity
    {
        /// <summary>
        /// Kept behind a property so that assigning commCellId, even 0, marks iscommCellIdSet,
        /// which tells an explicit id from an unset one; nothing clears the mark.
        /// </summary>
        private int _commCellId;

        public int commCellId
        {
            get { return _commCellId; }
            set { _commCellId = value; iscommCellIdSet = true; }
        }
        public bool iscommCellIdSet { get; private set; }
        public string commCellName { get; set; }
        public EntityType _type_ { get; set; }
    }

    public class ClientEntity
    {
        public int clientId { get; set; }
        public string clientName { get; set; }
        public string hostName { get; set; }
        public int commCellId { get; set; }
        public string commCellName { get; set; }
    }

    public class UserEntity
    {
        public int userId { get; set; }
        public string userName { get; set; }
    }

    public class NameValue
    {
        public string name { get; set; }
        public string value { get; set; }
    }
}
