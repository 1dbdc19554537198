/*
 * Per-image record for duplicate checks: database id, full and quick hashes, hash time and a
 * success flag.
 */
using System;

namespace ALLATO.Core.Import
{
   public interface IDuplicatesCheckerDBModel
   {
      long DataBaseID { get; set; }
      string FullHash { get; set; }
      string QuickHash { get; set; }
      DateTime? HashDate { get; set; }
      bool Success { get; set; }
   }
}
