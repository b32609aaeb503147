namespace Welvera.Models
{
    /// <summary>
    /// A folder as the server lists it (GET_FOLDER, ADD_FOLDER), grouped by the mailbox it belongs to.
    /// </summary>
    public class Folder
    {
        public long id { get; set; }
        public string name { get; set; }
        public long parentId { get; set; }
        public long emailId { get; set; }
    }
}
