/*
 * Exception recording the database path and persistence result of a failed document creation;
 * neither value is passed to the base exception's message.
 */
using System;

namespace ALLATO.Core.ModelEntities.Internals.Document;

public class DocumentCreationException : Exception
{
    public DocumentCreationException(string argPath, ModelEntitiesErrors.DbResult argResult)
    {
        DatabasePath = argPath;
        PersistencyResult = argResult;
    }

    public ModelEntitiesErrors.DbResult PersistencyResult { get; private set; }

    public string DatabasePath { get; private set; }
}
