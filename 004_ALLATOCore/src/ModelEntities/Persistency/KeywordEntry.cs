/*
 * Holds one keyword row: its text, its own id and its parent's id.
 */
namespace ALLATO.Core.ModelEntities.Persistency;

internal class KeywordEntry
{
    public string Keyword { get; protected set; }
    public long KeywordID { get; protected set; }
    public long ParentID { get; protected set; }

    /// <summary>
    /// The id comes first here, ahead of the keyword text.
    /// </summary>
    public KeywordEntry(long id, string keyword, long parentid)
    {
        Keyword = keyword;
        KeywordID = id;
        ParentID = parentid;
    }
}
