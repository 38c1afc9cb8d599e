using SQLite.Net.Attributes;

namespace MelroLix
{
    /// <summary>
    /// Links a clip (FKVideo) to one of its tags (FKTag). Rows are deleted one by one, so each has
    /// its own key.
    /// </summary>
    [SQLite.Net.Attributes.Table("TblVideos_Tags")]
    public class TblVideos_Tags
    {
        [SQLite.Net.Attributes.PrimaryKey, SQLite.Net.Attributes.AutoIncrement]
        public int Id
        {
            get;
            set;
        }

        public int FKVideo
        {
            get;
            set;
        }

        public int FKTag
        {
            get;
            set;
        }
    }
}
