namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// A class that represents a child relationship to set a child to have a parent
    /// </summary>
    public class EntityParent
    {
        /// <summary>
        /// The id of the parent
        /// </summary>
        public string ParentID { get; set; }
        /// <summary>
        /// The id of the child
        /// </summary>
        public string ChildID { get; set; }
    }

}
