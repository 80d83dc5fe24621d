namespace EvneNo.Data
{
    /// <summary>
    /// A SQLite database file (see SQLiteDataHelper).
    /// </summary>
    public interface ISQLiteDb : IBaseDb
    {
        void Open(string path, string key, bool readOnly, bool utf16);

        void Compact();
    }
}
