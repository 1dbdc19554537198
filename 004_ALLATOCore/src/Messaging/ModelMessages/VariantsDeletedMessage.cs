/*
 * Record listing the UUIDs of variants that were deleted.
 */
using ALLATO.Framework.Messaging;
using System;
using System.Collections.Generic;

namespace ALLATO.Core.Messaging.ModelMessages
{
    public record VariantsDeletedMessage(IReadOnlyList<Guid> VariantUUIDsDeleted);
}
