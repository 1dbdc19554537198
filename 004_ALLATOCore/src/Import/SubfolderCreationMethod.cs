/*
 * How an import creates subfolders: none, by import date, or by name.
 */
namespace ALLATO.Core.Import;

public enum SubfolderCreationMethod
{
    DontCreate = 0,
    ByImportDate = 1,
    ByName = 2
}
