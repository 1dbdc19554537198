/*
 * Load priorities for batches; SchedulerKey orders larger values ahead of smaller ones.
 */
using System;

namespace ALLATO.Core.ModelEntities.Persistency.CollectionLoaderHelper
{
    [Flags]
    public enum Priority
    {
        Low = 1,
        Normal = 2,
        High = 3,
        RealTime = 4
    }
}
