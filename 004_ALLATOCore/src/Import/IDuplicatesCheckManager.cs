/*
 * Joins the duplicate-check database and functionality contracts, adding a completion flag, a
 * duplicate count, and callbacks that update a counter or reset a label.
 */
using System;
using ALLATO.ModelEntities.FeatureSpecific;

namespace ALLATO.Core.Import
{
    public interface IDuplicatesCheckManager : IDuplicatesCheckerDBModel, IDuplicatesCheckFunctionality
    {
        bool DuplicateCheckCompleted { get; set; }

        Action<int> m_updateDuplicateCounter { get; set; }
        Action ResetLabel { get; set; }
        int m_duplicatesNumber { get; set; }
    }
}
