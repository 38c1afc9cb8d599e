using SQLite.Net.Attributes;

namespace MelroLix
{
    /// <summary>
    /// A tag name. Its key column is TblTagsId, as the joins of the repository name it.
    /// </summary>
    [SQLite.Net.Attributes.Table("TblTags")]
    public class TblTags
    {
        [SQLite.Net.Attributes.PrimaryKey, SQLite.Net.Attributes.AutoIncrement, Column("TblTagsId")]
        public int Id
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }
    }
}
