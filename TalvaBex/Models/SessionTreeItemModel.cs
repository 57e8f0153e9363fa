namespace TalvaBex.Models
{
    /// <summary>
    /// Class that holds information that users can see and modify 
    /// inside Session Configuration tree view.
    /// </summary>
    public class SessionTreeItemModel
    {
        /// <summary>
        /// Name that will be shown in tree view.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Session files grouped under this node, whose file names and session models it carries.
        /// </summary>
        public List<SessionsFileModel> Tag { get; set; }
        /// <summary>
        /// Items that will be shown under this item.
        /// </summary>
        public List<SessionTreeItemModel> Items { get; set; }
    }
}
