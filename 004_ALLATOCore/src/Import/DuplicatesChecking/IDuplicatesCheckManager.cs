/*
 * Adds a completion flag, a duplicate count, and callbacks for the counter and label to duplicate
 * checking and its database model.
 */
using System;
using ALLATO.ModelEntities.FeatureSpecific;

namespace ALLATO.Core.Import.DuplicatesChecking;

public interface IDuplicatesCheckManager : IDuplicatesCheckFunctionality, IDuplicatesCheckerDBModel
{
    bool DuplicateCheckCompleted { get; set; }
    Action<int> UpdateDuplicateCounter { get; set; }
    Action ResetLabel { get; set; }
    int DuplicatesNumber { get; set; }
}
