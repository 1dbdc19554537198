/// <summary>
/// Distinguishes two document kinds, Session (value 0) and Catalog (value 1).
/// </summary>
public enum EnumDatabaseDocumentType { Session, Catalog }
